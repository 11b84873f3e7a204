using Microsoft.Extensions.DependencyInjection;

namespace Moonlit.App
{
    /// <summary>
    /// The application that uses the library implements this and hands in its services.
    /// </summary>
    public interface IMoonlitApplicationBuilder
    {
        IServiceCollection Services { get; }
    }
}
