/*
 * Certificate types and status, dictation status, and message status and priority.
 */
namespace ValmeRex.Data.Models;

/// <summary>
/// Custom is 4, the value it would get anyway after Referral (3), while CertificateType puts Custom
/// at 99.
/// </summary>
public enum MedicalCertificateType { SickLeave, FitToWork, MedicalReport, Referral, Custom = 4 }
public enum MedicalCertificateStatus { Draft, Issued, Revoked }
public enum CertificateType { SickLeave, FitnessCertificate, MedicalReport, ReferralLetter, DisabilityCertificate, SchoolExcuse, Custom = 99 }
public enum DictationStatus { Recording, Transcribing, Completed, Failed }
public enum MessageStatus { Sent, Delivered, Read }
public enum MessagePriority { Normal, Urgent }
public enum DirectMessageStatus { Draft, Sent, Delivered, Read, Failed }
