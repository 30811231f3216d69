using System.Net;

namespace Caltevia.Droid.Interfaces
{
    /// <summary>
    /// The host's error bar, reached by fragments.
    /// </summary>
    public interface IErrorBarInteraction
    {
        void ShowErrorBar(HttpStatusCode statusCode, string message);
        void DismissErrorBar();
    }
}
