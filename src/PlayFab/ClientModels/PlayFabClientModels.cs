/*
 * Declares two enums with implicit values. ContinentCode numbers its seven two-letter codes 0 to 6
 * in listed order.
 */
using PlayFab.SharedModels;
using PlayFab.Public;
using PlayFab.Internal;
using PlayFab;

namespace PlayFab.ClientModels {
    public enum CloudScriptRevisionOption
    {
        Live,
        Latest,
        Specific
    }

    public enum ContinentCode
    {
        AF, 
        AN,
        AS,
        EU,
        NA,
        OC,
        SA
    }
}
