/*
 * Represents the action that ends a successful parse; it carries no data and prints as a fixed
 * word.
 */
using System;

namespace Jalrelix.Parsing
{
    // Accept action
    [Serializable]
    public class AcceptAction : ParserAction
    {
        // Constructor
        public AcceptAction()
        {
        }

        // GetHashCode override
        public override int GetHashCode()
        {
            // XOR with a fixed constant always shifts the value away from the plain base hash.
            return base.GetHashCode() ^ 12312;
        }

        public override string ToString()
        {
            return "Accept";
        }
    }
}
