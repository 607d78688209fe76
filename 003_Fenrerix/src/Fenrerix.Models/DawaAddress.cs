/*
 * Nullable address shape nested three levels deep: DawaAddressModel holds Etage, Dør and an
 * Adgangsadresse, which holds Husnr, Supplerendebynavn and the Vejstykke, Postnummer and Kommune
 * objects. Any reference may be null, so readers must check each level.
 */
namespace Fenrerix.Models;

public class DawaAddressModel
{
    public string? Etage { get; set; }
    public string? Dør { get; set; }
    public Adgangsadresse? Adgangsadresse { get; set; }
}

public class Adgangsadresse
{
    public Vejstykke? Vejstykke { get; set; }
    public string? Husnr { get; set; }
    public string? Supplerendebynavn { get; set; }
    public Postnummer? Postnummer { get; set; }
    public Kommune? Kommune { get; set; }
}

public class Vejstykke
{
    public string? Navn { get; set; }
}

public class Postnummer
{
    public string? Nr { get; set; }
    public string? Navn { get; set; }
}

public class Kommune
{
    public string? Kode { get; set; }
    public string? Navn { get; set; }
}
