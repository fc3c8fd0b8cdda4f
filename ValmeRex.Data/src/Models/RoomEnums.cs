/*
 * Room types and the kinds of resource.
 */
namespace ValmeRex.Data.Models;

public enum RoomType { Consultation, Procedure, Lab, Imaging, Emergency, WaitingArea, Other = 99 }
public enum ResourceType { Room, Chair, Equipment, Doctor }
