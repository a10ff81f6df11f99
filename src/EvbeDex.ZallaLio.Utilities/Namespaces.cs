// Namespaces that the code imports but takes nothing from; an empty declaration is enough for
// the using directives to compile.

namespace EvbeDex.Common
{
}

namespace EvbeDex.Utility
{
}

namespace Utility
{
}

namespace EvbeDex.ZallaLio.MailHandling
{
}

namespace EvbeDex.ZallaLio.Shared
{
}

namespace EvbeDex.ZallaLio.Utility
{
}
