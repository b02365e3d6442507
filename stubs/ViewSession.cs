// Stand-in for Awesome.Iiko.ViewSession, the maker's UI-session library, which no registry here
// serves: it only records whether the session is initialised.
namespace Awesome.Iiko.ViewSession
{
    using Awesome.Iiko.ViewSession.Enums;

    public interface IViewSession { }

    public class ViewSession : IViewSession
    {
        public ViewSession(ProcessAttachingType processAttachingType) { }

        public static bool IsInitialized { get; private set; }

        public static void Initialize() => IsInitialized = true;

        public static void Shutdown() => IsInitialized = false;
    }
}

namespace Awesome.Iiko.ViewSession.Enums
{
    public enum ProcessAttachingType
    {
        Default,
    }
}
