/*
 * Pairs an OauthIssuer with an OauthPublicKeys instance built from its issuer and JWKS URLs. It
 * forwards key lookups by token issuer and key id, and disposes that instance with itself.
 */
using System;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;

namespace Alrenex.Talvivex.Common.Identity;

internal class EffectiveOauthIssuer : IDisposable
{
    private OauthPublicKeys _publicKeys;

    public EffectiveOauthIssuer(OauthIssuer issuer)
    {
        Issuer = issuer;
        _publicKeys = new OauthPublicKeys(issuer.IssuerUrl, issuer.JwksUrl);
    }

    public OauthIssuer Issuer { get; }

    /// <summary>
    /// Returns the key source's ValueTask without awaiting it.
    /// </summary>
    public ValueTask<JsonWebKey> GetPublicKey(string tokenIssuerUrl, string kid)
    {
        return _publicKeys.GetPublicKey(tokenIssuerUrl, kid);
    }

    public void Dispose()
    {
        _publicKeys.Dispose();
    }
}
