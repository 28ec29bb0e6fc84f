namespace Talrenix.Utilities
{
    /// <summary>
    /// Interface for providing validation mode by channel
    /// </summary>
    public interface IValidationModeResponse
    {
        /// <summary>
        /// Signal conditioning device channel, ie Flat Lens A, B or Puck
        /// </summary>
        int Channel { get; }
        /// <summary>
        /// Validation mode
        /// </summary>
        ValidationMode ValidationMode { get; }
    }
}
