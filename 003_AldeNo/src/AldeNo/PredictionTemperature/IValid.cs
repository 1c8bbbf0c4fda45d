namespace AldeNo.PredictionTemperature
{
    /// <summary>The IValid interface.</summary>
    public interface IValid
    {
        /// <summary>Gets or sets the validity flag at the given index.</summary>
        bool this[int index] { get; set; }
    }
}
