/*
 * An empty fault: its type alone is the message, with no data.
 */
using System.Runtime.Serialization;

namespace SELive.SELiveBroker.Service.Faults
{
    [DataContract]
    public class NoSuitableServiceFoundFault
    {
    }
}
