using System;

namespace Com.Google.Android.Gms.Common.Api
{
    /// <summary>Provides interface for receiving result callbacks.</summary>
    /// <typeparam name="R">Specific result type.</typeparam>
    public interface ResultCallback<R> where R : Result
    {
        /// <summary>Handle a result arriving from an asynchronous operation.</summary>
        /// <param name="result">User can use PendingResult.await() to block until the result is
        /// returned.</param>
        void onResult(R arg_Result_1);
    }
}
