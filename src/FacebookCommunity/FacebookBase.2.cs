using System;

namespace Obvivia.FacebookCommunity
{
    public enum BaseLoadState { Full, Partial, Error }
    /// <summary>
    /// Receives the session together with the exception being reported.
    /// </summary>
    public delegate void FacebookActivityLogHandler(FacebookSession Session, Exception ex);
}
