namespace ValmeRex.Shared.UI.Components.Layout;

/// <summary>What the navigation visibility predicates (<see cref="NavItem.When"/>) may ask about the session.</summary>
public interface INavContext
{
    /// <summary>The clinic has the module enabled.</summary>
    bool Mod(string module);

    /// <summary>A medical (non-pharmacy) clinic, or a pharmacy with the module enabled.</summary>
    bool MedicalOnly(string module);

    bool IsClinicAdministrator { get; }
}
