/*
 * Four task priority levels, ordered from Low to Urgent.
 */
namespace ValmeRex.Data.Models;

public enum TaskPriorityLevel { Low, Medium, High, Urgent }
