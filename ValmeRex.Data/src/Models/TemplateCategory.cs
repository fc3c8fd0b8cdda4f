/*
 * Categories a message template can belong to, covering appointment, clinical, billing, marketing
 * and general messages, with Other as a catch-all.
 */
namespace ValmeRex.Data.Models;

public enum TemplateCategory { General, Reminder, Confirmation, Cancellation, BookingConfirmation, BookingCancellation, FollowUp, Recall, LabResults, PaymentConfirmation, WelcomeMessage, ClinicAnnouncement, SecureMessageNotice, Session, Marketing, MarketingPromotion, MarketingHealthEducation, Utility, Authentication, Service, Other }
