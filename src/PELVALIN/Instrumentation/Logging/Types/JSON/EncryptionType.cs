/*
 * Names two encryption choices, None and RSA, with fixed numeric values 0 and 1.
 */
using System;

namespace PELVALIN.Instrumentation.Logging.Types.JSON;

[Serializable]
public enum EncryptionType
{
    None = 0,
    RSA = 1
}
