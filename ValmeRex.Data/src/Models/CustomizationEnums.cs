/*
 * Custom field target entities and data types, custom form kinds, and form field input types.
 */
namespace ValmeRex.Data.Models;

public enum CustomFieldEntityType { Patient, Examination, Booking, Clinic }
public enum CustomFieldType { Text, Number, Date, Bool, Select, MultiSelect, TextArea }
public enum CustomFormType { PatientIntake, ClinicalAssessment, FollowUp, Survey, Consent, Administrative, Other = 99 }
/// <summary>
/// Shared names differ from CustomFieldType: Date is 3 here but 2 there.
/// </summary>
public enum FormFieldType { Text, TextArea, Number, Date, DateTime, Dropdown, RadioButton, Checkbox, MultiSelect, FileUpload, Signature, Rating, Scale, Other = 99 }
