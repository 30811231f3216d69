/*
 * Initialize registers CloudDataStore as the IDataStore service in ServiceLocator.
 */
using Caltevia.ConsumerApi;

namespace Caltevia
{
    public class App
    {
        public static void Initialize()
        {
    		ServiceLocator.Instance.Register<IDataStore, CloudDataStore>();
        }
    }
}
