namespace AldeNo.PredictionTemperature
{
    /// <summary>The Time interface.</summary>
    public interface ITime
    {
        /// <summary>Gets or sets the time at the given index.</summary>
        double this[int index] { get; set; }
    }
}
