namespace Com.Google.Android.Gms.Common.Api
{
    /// <summary>Provides access to the result of an asynchronous operation.</summary>
    public interface Result
    {
        /// <summary>Gets the status of the operation.</summary>
        Status getStatus();
    }
}
