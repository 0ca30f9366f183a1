/*
 * Keeps a fixed in-memory table that pairs ushort codes with channel classes, and offers three
 * lookups over it: code to class, class to code, and channel parameter number to code. All three
 * read the same static array and scan it from the front, returning on the first hit, so the order
 * of the array settles any tie. The array is built once, when the class is first used, and none of
 * the methods here write to it. No call order is needed between the lookups. A miss comes back as
 * null from the class lookup and as 0 from the two code lookups.
 */
using System;
using System.Linq;

namespace PELVALIN.GM.PID
{
    /// <summary>
    /// One row of the table, pairing a stable numeric code with the channel class it stands for.
    /// </summary>
    public class PIDMapMatrixEntry
    {
        /// <summary>
        /// Init-only, so an entry's code and class are fixed once the table initializer sets them.
        /// Left unset, the code would default to 0, which is the "no mapping" value, so every entry
        /// in the table sets it explicitly.
        /// </summary>
        public ushort Mapping { get; init; }
        /// <summary>
        /// Defaults to object rather than null, so an entry built without a type still holds a
        /// non-null type that matches no real channel.
        /// </summary>
        public Type PidType { get; init; } = typeof(object);
    }
    /// <summary>
    /// Translates between the numeric codes and the channel classes in both directions. Codes 1 to
    /// 35 hold the standard channels, 1000 and up the GM engine channels, and 2000 to 2017 the
    /// generic byte, word and floating-point slots. The value 0 is kept as the "no mapping" result,
    /// so no entry may use it.
    /// </summary>
    public static class PIDMapMatrix
    {
        /// <summary>
        /// Lookups scan this array in order and return the first match, so every code and every
        /// type must appear only once; a duplicate would hide the later entry. The codes in the
        /// 1000 range are not contiguous (1009 and 1020 are unused), so treat a code as an
        /// identifier, not an index. Changing a code already in use changes what any stored value
        /// with that code resolves to.
        /// </summary>
        private static readonly PIDMapMatrixEntry[] Map = new PIDMapMatrixEntry[]
        {
            new PIDMapMatrixEntry()
                {
                    // Codes in the 1 to 35 block follow the order of the entries; the GM engine
                    // block below keeps its own numbering even though it comes after the generic
                    // block in the array.
                    PidType = typeof(SAE_APP_D),
                    Mapping = 1
                },
                new PIDMapMatrixEntry()
                {
                    PidType = typeof(SAE_APP_E),
                    Mapping = 2
                },
                new PIDMapMatrixEntry()
                {
                    PidType = typeof(SAE_APP_F),
                    Mapping = 3
                },
                new PIDMapMatrixEntry()
                {
                    PidType = typeof(SAE_BARO),
                    Mapping = 4
                },
                new PIDMapMatrixEntry()
                {
                    PidType = typeof(SAE_CATEMP11),
                    Mapping = 5
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_CATEMP21),
                    Mapping = 6
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_ECT),
                    Mapping = 7
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_FLI),
                    Mapping = 8
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_FRP),
                    Mapping = 9
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_FRP_C),
                    Mapping = 10
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_IAT),
                    Mapping = 11
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_LAMBDA),
                    Mapping = 12
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_LOAD_ABS),
                    Mapping = 13
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_LOAD_PCT),
                    Mapping = 14
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_LONGFT1),
                    Mapping = 15
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_LONGFT2),
                    Mapping = 16
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_MAF),
                    Mapping = 17
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_MAP),
                    Mapping = 18
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_RPM),
                    Mapping = 19
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_SHRTFT1),
                    Mapping = 20
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_SHRTFT2),
                    Mapping = 21
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_SPARKADV),
                    Mapping = 22
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_TAC_PCT),
                    Mapping = 23
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_TP),
                    Mapping = 24
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_TP_B),
                    Mapping = 25
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_TP_C),
                    Mapping = 26
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_TP_R),
                    Mapping = 27
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_VPRW),
                    Mapping = 28
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_VSS),
                    Mapping = 29
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_WO2S11_B_LAMBDA),
                    Mapping = 30
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_WO2S21_B_LAMBDA),
                    Mapping = 31
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_AAT),
                    Mapping = 32
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_O2S11_O2SV),
                    Mapping = 33
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_O2S21_O2SV),
                    Mapping = 34
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(SAE_FLX),
                    Mapping = 35
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GENERIC_DMA_BYTE1),
                    Mapping = 2000
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GENERIC_DMA_BYTE2),
                    Mapping = 2001,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GENERIC_DMA_BYTE3),
                    Mapping = 2002,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GENERIC_DMA_BYTE4),
                    Mapping = 2003,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GENERIC_DMA_BYTE5),
                    Mapping = 2004,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GENERIC_DMA_BYTE6),
                    Mapping = 2005,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GENERIC_DMA_WORD1),
                    Mapping = 2006,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GENERIC_DMA_WORD2),
                    Mapping = 2007,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GENERIC_DMA_WORD3),
                    Mapping = 2008,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GENERIC_DMA_WORD4),
                    Mapping = 2009,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GENERIC_DMA_WORD5),
                    Mapping = 2010,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GENERIC_DMA_WORD6),
                    Mapping = 2011,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GENERIC_DMA_FP1),
                    Mapping = 2012,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GENERIC_DMA_FP2),
                    Mapping = 2013,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GENERIC_DMA_FP3),
                    Mapping = 2014,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GENERIC_DMA_FP4),
                    Mapping = 2015,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GENERIC_DMA_FP5),
                    Mapping = 2016,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GENERIC_DMA_FP6),
                    Mapping = 2017,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_AF_CALC),
                    Mapping = 1000
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_APP_POS),
                    Mapping = 1001
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_BOOST_DC__BOSCH),
                    Mapping = 1002
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_BOOST_DC__DELPHI),
                    Mapping = 1003
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_BOOST_DSD__BOSCH),
                    Mapping = 1004
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_BOOST_DSD__DELPHI),
                    Mapping = 1005
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_BOOST_P__BOSCH),
                    Mapping = 1006
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_BOOST_P__DELPHI),
                    Mapping = 1007,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_BOOST_V),
                    Mapping = 1008,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_CMP_ANG_EXH),
                    Mapping = 1010,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_CMP_ANG_EXH2),
                    Mapping = 1011,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_CMP_ANG_INT),
                    Mapping = 1012,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_CMP_ANG_INT2),
                    Mapping = 1013,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_CMP_DES_EXH),
                    Mapping = 1014,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_CMP_DES_EXH2),
                    Mapping = 1015,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_CMP_DES_INT),
                    Mapping = 1016,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_CMP_DES_INT2),
                    Mapping = 1017,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_COOL_FAN_CMD),
                    Mapping = 1018,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_ECT1ST),
                    Mapping = 1019,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_EOP),
                    Mapping = 1021,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_HO2S11),
                    Mapping = 1022,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_HO2S12),
                    Mapping = 1023,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_HO2S21),
                    Mapping = 1024,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_HO2S22),
                    Mapping = 1025,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_IAT2),
                    Mapping = 1026,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_IGN1),
                    Mapping = 1027,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_INJ),
                    Mapping = 1028,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_INJ_PWM_B1),
                    Mapping = 1029,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_INJ_PWM_B2),
                    Mapping = 1030,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_KR),
                    Mapping = 1031,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_KRB),
                    Mapping = 1032,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_MAF),
                    Mapping = 1033,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_TCS_TORQ_DEL),
                    Mapping = 1034,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_TCS_TORQ_REQ_BTCS),
                    Mapping = 1035,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_TP_IANGTP),
                    Mapping = 1036,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_TP_S1),
                    Mapping = 1037,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_TP_S2),
                    Mapping = 1038,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_TPDES_ANGTP),
                    Mapping = 1039,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_TRQ_ACT),
                    Mapping = 1040,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_TRQ_CMD),
                    Mapping = 1041,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_TRQ_LIMIT),
                    Mapping = 1042,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_VOL_EFF),
                    Mapping = 1043,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_CMP_DES_INTD),
                    Mapping = 1044,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_CMP_DES_EXHD),
                    Mapping = 1045,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_CMP_DES_INTD2),
                    Mapping = 1046,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_CMP_DES_EXHD2),
                    Mapping = 1047,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_BARO),
                    Mapping = 1048,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_WO2S11_B_LAMBDA),
                    Mapping = 1049,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_WO2S21_B_LAMBDA),
                    Mapping = 1050,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_BOOST_PB__BOSCH),
                    Mapping = 1051,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_FRPDES),
                    Mapping = 1052,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_BYPASS_DC),
                    Mapping = 1053,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_BPV_CMD),
                    Mapping = 1054,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_INJ_B2),
                    Mapping = 1055,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_12E0),
                    Mapping = 1056,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_1250),
                    Mapping = 1057,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_INJ__LS1),
                    Mapping = 1058,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_INJ_B2__LS1),
                    Mapping = 1059,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_1172),
                    Mapping = 1060,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_FC1E),
                    Mapping = 1061,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_2429TURBOAIR),
                    Mapping = 1062,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_2428TURBOPR),
                    Mapping = 1063,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_COMPSENS),
                    Mapping = 1064,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_2437OCTSCL),
                    Mapping = 1065,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_CMP_ANG_EXH_POSNEG),
                    Mapping = 1066,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_CMP_ANG_INT_POSNEG),
                    Mapping = 1067,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_CMP_DES_EXH_POSNEG),
                    Mapping = 1068,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_CMP_DES_INT_POSNEG),
                    Mapping = 1069,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_MAP16__DELPHI),
                    Mapping = 1070,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_BARO2),
                    Mapping = 1071,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_MAF_HZ2),
                    Mapping = 1072,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_MAF2),
                    Mapping = 1073,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_BOOST_DC__DELPHI2),
                    Mapping = 1074,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_IAT3),
                    Mapping = 1075,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_BOOST_ELEC_WG_POS_CMD),
                    Mapping = 1076,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_BOOST_ELEC_WG_POS_DES),
                    Mapping = 1077,
                },
                new PIDMapMatrixEntry() {
                    PidType = typeof(GM_ENGINE_BOOST_ELEC_WG_POS_ACT),
                    Mapping = 1078,
                },
        };
        
        /// <summary>
        /// Returns the channel class for a code, or null when the code is 0 or no entry has it.
        /// </summary>
        public static Type GetTypeForMapping(ushort mapping)
        {
            // Zero means "no mapping", so it is turned down here without scanning the table.
            if (mapping == 0)
                return null;

            // A linear scan is enough because the table is small and fixed; the first match wins.
            for (int i = 0; i < Map.Length; i++)
            {
                // This is an exact numeric match on the code. For example, 1009 falls in the gap
                // of the engine block, so it matches nothing here and drops to the null return,
                // just as 36, 1079 or 3000 would.
                if (Map[i].Mapping == mapping) 
                {
                    // Returning here ends the scan, so an entry further down that reused this code
                    // could never be reached. The result is the class itself, not an instance; a
                    // caller that needs a channel object must still construct one.
                    return Map[i].PidType;
                }
            }
            // Reached for any nonzero code that no entry holds, such as 36 or 1020. Callers cannot
            // tell this case apart from a 0 argument, since both give null.
            return null;
        }

        /// <summary>
        /// Reverse lookup from a channel class to its code, returning 0 when the type is not in the
        /// table.
        /// </summary>
        public static ushort GetMappingForType(Type type)
        {
            // There is no early exit for a null argument, so a null type runs the whole loop and
            // ends at the 0 return; every entry sets its class through typeof. For the same reason
            // typeof(object), the property's default, also gives 0.
            for (int i = 0; i < Map.Length; i++)
            {
                // Type equality is exact: a class derived from a listed channel does not match its
                // base class, and a null argument matches no entry.
                if (Map[i].PidType == type)
                {
                    // Codes are unique in the table, so this is the only code for the type. For
                    // example, typeof(GM_ENGINE_MAF) gives 1033 and typeof(SAE_MAF) gives 17;
                    // these are two separate entries despite their similar names.
                    return Map[i].Mapping;
                }
            }
            // 0 is the same value that GetTypeForMapping turns away. So
            // GetTypeForMapping(GetMappingForType(t)) yields null for any unlisted t, rather than
            // the class of some other entry.
            return 0;
        }

        /// <summary>
        /// Finds the code of the first channel whose parameter number equals pidnum, or 0 when none
        /// does.
        /// </summary>
        public static ushort GetMappingForPIDNum(ushort pidnum)
        {
            // Every call builds a new instance of each listed type through its parameterless
            // constructor until one matches, so the cost grows with the table size and any side
            // effects of those constructors run here. A type that does not cast to PID gives null
            // and is skipped. If two channels share a parameter number, only the first one in
            // table order is returned.
            return Map.Where(entry => ((PID?)Activator.CreateInstance(entry.PidType))?.PIDNum == pidnum).FirstOrDefault((PIDMapMatrixEntry?)null)?.Mapping ?? (ushort)0;
        }
    }
}
