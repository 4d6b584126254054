/*
 * Wraps a User with a UTC last-access timestamp that starts at construction and can be updated
 * later.
 */
using System;

namespace Alrenex.Talvivex.Common.Identity
{
    public class CachedUser
    {
        public User User { get; private set; }
        public DateTime LastAccessUtc { get; set; }

        public CachedUser(User user)
        {
            User = user;
            LastAccessUtc = DateTime.UtcNow;
        }
    }
}
