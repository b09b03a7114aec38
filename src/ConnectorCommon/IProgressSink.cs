/*
 * A progress receiver with a settable percentage and a cancellation flag.
 */
using System;

namespace Obvivia.ConnectorCommon
{
    public interface IProgressSink
    {
        float Percent { get; set; }
        Boolean Cancel { get; set; }
    }
}
