/*
 * Stages of an online payment, including refunded and cancelled.
 */
namespace ValmeRex.Data.Models;

public enum OnlinePaymentStatus { Pending, Processing, Completed, Failed, Refunded, Cancelled }
