namespace FSharp.Extensions.ResultComputations;

/// <summary>
/// The builder of Result computations; ComputationBuilders holds the shared instance.
/// </summary>
[System.Serializable]
public sealed class ResultBuilder
{
}

/// <summary>
/// The builder of async Result computations; ComputationBuilders holds the shared instance.
/// </summary>
[System.Serializable]
public sealed class AsyncResultBuilder
{
}
