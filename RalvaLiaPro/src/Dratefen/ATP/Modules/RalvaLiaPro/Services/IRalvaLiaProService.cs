/*
 * Declares one operation, LaunchApplication, by which a caller starts the application.
 */
namespace Dratefen.ATP.Modules.RalvaLiaPro.Services
{
    public interface IRalvaLiaProService
    {
        void LaunchApplication();
    }
}
