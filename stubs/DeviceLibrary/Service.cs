// Stands in for the outside library's base of background services.
namespace RALMEDEX.DASLib.Service
{
    public abstract class ServiceBase
    {
        public string ServiceName()
        {
            return GetType().Name;
        }

        public class CallbackData
        {
        }
    }
}
