/*
 * Stages of a lens order, from ordered to delivered or cancelled.
 */
namespace ValmeRex.Data.Models;

public enum LensOrderStatus { Ordered, InProduction, Ready, Delivered, Cancelled }
