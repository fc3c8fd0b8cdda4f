/*
 * Status and type values for consents and consent directives, credential status, and the actions a
 * retention rule can take.
 */
namespace ValmeRex.Data.Models;

public enum ConsentStatus { Active, Expired, Revoked, Superseded }
/// <summary>
/// Custom is 99, not the 8 it would get after Telehealth (7).
/// </summary>
public enum ConsentType { GeneralTreatment, Procedure, Anesthesia, Surgery, Photography, Research, DataSharing, Telehealth, Custom = 99 }
public enum ConsentDirectiveStatus { Draft, Active, Inactive, Revoked, EnteredInError }
public enum ConsentDirectiveType { Deny, Permit }
public enum CredentialStatus { Active, Expired, Revoked, Pending }
public enum RetentionAction { SoftDelete, Anonymize, Archive, PermanentDelete }
