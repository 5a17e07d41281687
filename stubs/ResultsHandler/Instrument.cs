// Stand-in for the outside library CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral (not available):
// what a scalar dialog asks of an instrument.
namespace CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral
{
    public interface IInstrument
    {
    }

    /// <summary>An instrument that has limits for its scalars.</summary>
    public interface IInstrumentDataSupport
    {
        ILimitsPool Limits { get; }
    }
}
