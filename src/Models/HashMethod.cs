/*
 * Holds XML Digital Signature algorithm identifier URIs for SHA-256 and SHA-1.
 */
namespace Starter.Core.Models;

public static class HashMethod
{
    public const string Sha256 = "http://www.w3.org/2000/09/xmldsig#sha256";
    public const string Sha1 = "http://www.w3.org/2000/09/xmldsig#sha1";
}
