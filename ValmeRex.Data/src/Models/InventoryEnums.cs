/*
 * Equipment status, inventory transaction kinds and investigation kinds.
 */
namespace ValmeRex.Data.Models;

public enum EquipmentStatus { Active, InMaintenance, OutOfService, Retired }
/// <summary>
/// Values run from 1 to 8, so 0 has no name.
/// </summary>
public enum InventoryTransactionType { StockIn = 1, StockOut = 2, Adjustment = 3, Return = 4, Expired = 5, Damaged = 6, Dispensed = 7, Used = 8 }
public enum InvestigationKind { Lab, Imaging }
