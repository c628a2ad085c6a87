namespace Dazzle.Model
{
    /// <summary>
    /// A public key in JSON Web Key form (RFC 7517): key type, and for RSA the modulus and exponent.
    /// </summary>
    public class JsonWebKey
    {
        public string kty { get; set; }

        public string n { get; set; }

        public string e { get; set; }
    }
}
