/*
 * Holds eight string settings (URIs, user credentials, client id and secret, scope), each read and
 * written by XmlSerializer under an XML element with the property's own name.
 */
using System.Xml.Serialization;

namespace Velderen.LORVENIA.Common.Dto {
 public class DtoObApiConnectionData {

  /// <summary>
  /// The element name is set explicitly, so renaming the property alone keeps existing XML files
  /// readable.
  /// </summary>
  [XmlElement ("ServerTokenUriPath")]
  public string ServerTokenUriPath { get; set; }

  [XmlElement ("UrlWebApi")]
  public string UrlWebApi { get; set; }

  [XmlElement ("Username")]
  public string Username { get; set; }

  [XmlElement ("Password")]
  public string Password { get; set; }

  [XmlElement ("ClientId")]
  public string ClientId { get; set; }

  [XmlElement ("ClientSecret")]
  public string ClientSecret { get; set; }

  [XmlElement ("Scope")]
  public string Scope { get; set; }

  [XmlElement ("ServerDirectoryRestUriPath")]
  public string ServerDirectoryRestUriPath { get; set; }

 }
}
