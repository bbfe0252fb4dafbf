/*
 * Builds a NullSelveRaStatus for a null or empty status string and parses any other string into a
 * SelveRaStatus.
 */
using System;

namespace AN.Drivers.SelveRa.Info
{
    public static class SelveRaStatusFactory
    {
        public static ISelveRaStatus GetStatus(string status)
        {
            if (String.IsNullOrEmpty(status))
            {
                return new NullSelveRaStatus();
            }

            return new SelveRaStatus(status);
        }
    }
}
