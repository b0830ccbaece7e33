/*
 * Builds one shared ICU collator on first use. Initialize first unpacks the three native ICU
 * libraries that icu.net loads, then creates the collator, and it does nothing once Collator is
 * set. Collator stays null until Initialize has run.
 */
using Icu.Collation;

namespace GarviVo.Parsers.PlayCounts.Sqlite
{
    static class Icu
    {
        public static RuleBasedCollator Collator
        {
            get;
            private set;
        }

        public static void Initialize()
        {
            if (Collator == null)
            {
                //write embedded resources to unzipped bin dir, dlls will be unmanaged and needed by icu.net
                GarviVoLibrary.UnpackEmbeddedResource("icudt4n.dll", true);
                GarviVoLibrary.UnpackEmbeddedResource("icuin4n.dll", true);
                GarviVoLibrary.UnpackEmbeddedResource("icuuc4n.dll", true);

                Collator = new RuleBasedCollator("");
                // Numeric collation compares runs of digits by value, so "Track 2" sorts before
                // "Track 10".
                Collator.NumericCollation = global::Icu.Collation.NumericCollation.On;
            }
        }
    }
}
