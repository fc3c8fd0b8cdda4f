/*
 * Status and relationship values for patient and family accounts.
 */
namespace ValmeRex.Data.Models;

public enum PatientAccountStatus { Active, Inactive, OnHold, Closed, ClosedOutstanding, LinkedToDebtor }
public enum FamilyAccountStatus { Active, Inactive }
/// <summary>
/// Spouse is 0 here but 2 in RelationshipType; the names both enums share carry different numbers,
/// and only Other matches, at 99.
/// </summary>
public enum FamilyRelationship { Spouse, Parent, Child, Sibling, Grandparent, Grandchild, Guardian, Other = 99 }
public enum RelationshipType { Parent, Child, Spouse, Sibling, Guardian, Grandparent, Other = 99 }
