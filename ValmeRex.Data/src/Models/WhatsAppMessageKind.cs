/*
 * Content kinds a WhatsApp message can carry, with Unsupported as the fallback.
 */
namespace ValmeRex.Data.Models;

public enum WhatsAppMessageKind { Text, Template, Image, Video, Audio, Document, Sticker, Location, Contacts, Interactive, Button, Reaction, Unsupported }
