/*
 * Statuses of expenses and leave requests, and kinds of leave.
 */
namespace ValmeRex.Data.Models;

public enum ExpenseStatus { Pending, Approved, Paid, Rejected, Cancelled }
public enum LeaveStatus { Pending, Approved, Rejected, Cancelled }
public enum LeaveType { Annual, Sick, Maternity, Paternity, Unpaid, Emergency, Other = 99 }
