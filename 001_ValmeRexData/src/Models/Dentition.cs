namespace ValmeRex.Data.Models;

public enum Dentition { Permanent, Primary }
