using System;

namespace EB.Sparx
{
    /// <summary>
    /// One-time tokens for requests that change the player's state: the server refuses a nonce it
    /// has already seen, so a request sent twice is applied once.
    /// </summary>
    public static class Nonce
    {
        public static string Generate()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
