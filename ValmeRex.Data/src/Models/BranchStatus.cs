/*
 * Operating status of a branch: active, inactive or under maintenance.
 */
namespace ValmeRex.Data.Models;

public enum BranchStatus { Active, Inactive, Maintenance }
