/*
 * Holds one entry with a number, name, address, identifier, expiry and note. Its fields are
 * private and set only by the constructors, and getters expose them. Clone returns a copy of the
 * entry.
 */
namespace Ibe200.Database {
internal class RecordEntry : CloneableBase {
  private long number;
  private string firstName;
  private string lastName;
  private string street;
  private string town;
  private string postalCode;
  private long identifier;
  private long expiry;
  private string note;
  public RecordEntry(long number, string firstName, string lastName, string street, string town, string postalCode,
      long identifier, long expiry, string note) {
    this.number = number;
    this.firstName = firstName;
    this.lastName = lastName;
    this.street = street;
    this.town = town;
    this.postalCode = postalCode;
    this.identifier = identifier;
    this.expiry = expiry;
    this.note = note;
  }

  /// <summary>
  /// Starts every string as empty rather than null and every number as zero, so the getters never
  /// return null for an entry built here.
  /// </summary>
  public RecordEntry() {
    number = 0;
    firstName = "";
    lastName = "";
    street = "";
    town = "";
    postalCode = "";
    identifier = 0;
    expiry = 0;
    note = "";
  }

  public long GetNumber() {
    return number;
  }

  public string GetFirstName() {
    return firstName;
  }

  public string GetLastName() {
    return lastName;
  }

  public string GetStreet() {
    return street;
  }

  public string GetTown() {
    return town;
  }

  public string GetPostalCode() {
    return postalCode;
  }

  public long GetIdentifier() {
    return identifier;
  }

  public long GetExpiry() {
    return expiry;
  }

  public string GetNote() {
    return note;
  }

  /// <summary>
  /// MemberwiseClone copies the fields one by one. The strings it shares cannot be changed, so the
  /// copy stays separate from the original.
  /// </summary>
  public override object Clone() {
    return MemberwiseClone();
  }
}
}
