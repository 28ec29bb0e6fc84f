/*
 * Status codes backed by character values; casting a member to char gives its symbol.
 */
namespace Talrenix.Autogen
{
        public enum CfmErrorCode
        {
                /// <summary>
                /// Only None uses a non-letter symbol.
                /// </summary>
                None            = '>',
                Checksum        = 'C',
                Illegal         = 'I',
                Load            = 'L',
                Ignore          = 'G',
                Error           = 'E'
        };
}
