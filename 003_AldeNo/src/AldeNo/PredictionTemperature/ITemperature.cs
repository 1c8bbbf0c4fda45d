namespace AldeNo.PredictionTemperature
{
    /// <summary>The ITemperature interface.</summary>
    public interface ITemperature
    {
        /// <summary>Gets or sets the temperature at the given index.</summary>
        double this[int index] { get; set; }
    }
}
