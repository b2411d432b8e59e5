using Xunit;

namespace PrinterCalibration.Tests
{
    /// <summary>The program's state is process-wide: its tests run one at a time.</summary>
    [CollectionDefinition("Program", DisableParallelization = true)]
    public class ProgramCollection
    {
    }
}
