/*
 * Builds the set of PIDs handed out as the standard list. GetStandardPIDs creates a fresh array of
 * newly constructed PID objects on every call and holds no state between calls. SAE_LOAD_PCT,
 * SAE_MAP and the GENERIC_DMA classes shown alongside it are not entries in this array.
 */
namespace PELVALIN.GM.PID
{
   public static class E889099PID
     {
        /// <summary>
        /// This helper class will get the known e88909900 and OpenGM2 standard PIDS
        /// </summary>
        /// <returns></returns>
        public static PID[] GetStandardPIDs ()
         {
            // Each call allocates a new array and new instances, so a caller can change or keep
            // the entries without affecting what later calls return. Entries reach the caller in
            // the order written here.
            return  new PID[] {
            new SAE_RPM(),
            new GM_ENGINE_MAF(),
            new SAE_MAF(),
            new GM_ENGINE_INJ_PWM_B1(),
            new GM_ENGINE_INJ_PWM_B2(),
            new GM_ENGINE_TP_IANGTP(),
            new SAE_SPARKADV(),
            new GM_ENGINE_TPDES_ANGTP(),
            new SAE_LAMBDA(),
            new SAE_LOAD_ABS(),
            new GM_ENGINE_KR(),
            new GM_ENGINE_AF_CALC(),
            new SAE_CATEMP11(),
            new SAE_CATEMP21(),
            new GM_ENGINE_MAP16__DELPHI(),
            new GM_ENGINE_BOOST_DSD__DELPHI(),
            new SAE_TP_R(),
            new SAE_TP(),
            new SAE_IAT(),
            new SAE_ECT(),
            new SAE_LONGFT1(),
            new SAE_LONGFT2(),
            new SAE_SHRTFT1(),
            new SAE_SHRTFT2(),
            new GM_ENGINE_HO2S11(),
            new GM_ENGINE_HO2S21(),
            new GM_ENGINE_IGN1(),
            new GM_ENGINE_TP_S1(),
            new SAE_BARO(),
            new GM_ENGINE_IAT3(),
            new GM_ENGINE_CMP_DES_INT_POSNEG(),
            new GM_ENGINE_CMP_DES_EXH_POSNEG(),
            new GM_ENGINE_APP_POS(),
            new GM_ENGINE_TRQ_LIMIT(),
            new GM_ENGINE_TRQ_ACT(),
            new GM_ENGINE_TRQ_CMD(),
            new GM_ENGINE_FRPDES(),
            new SAE_FRP_C(),
            new SAE_FLI(),
            new SAE_AAT(),
            new SAE_VSS(),
            new GM_ENGINE_BOOST_P__DELPHI(),
            new SAE_FLX(),
            new SAE_FRP()};
         }

     }
}
