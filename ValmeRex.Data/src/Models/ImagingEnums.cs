namespace ValmeRex.Data.Models;

public enum ImagingModality { XRay, Ultrasound, CT, MRI, Mammography, Fluoroscopy, PETScan, DXA }
public enum ImagingOrderStatus { Ordered, Scheduled, InProgress, Completed, Reported, Cancelled, Rejected }
public enum ImagingPriority { Routine, Urgent, Stat }
/// <summary>
/// Same members and numbers as ImagingOrderStatus, save its last member, Rejected.
/// </summary>
public enum ImagingStudyStatus { Ordered, Scheduled, InProgress, Completed, Reported, Cancelled }
