namespace Fenrerix.Domain;

/// <summary>
/// None is the zero value, so an unset field reads as None.
/// </summary>
public enum UserType
{
    /// Ukendt
    None, 
    /// Privat person
    Person,
    /// Sagsbehandler
    Professional,
    /// Badessystem
    System
}
