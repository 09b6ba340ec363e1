// Namespaces that the code imports but takes no type from. Each needs one type to exist.

namespace CALBETEC.Mercury.Common.Content
{
    internal static class NamespaceMarker { }
}

namespace CALBETEC.Mercury.Common.Processing
{
    internal static class NamespaceMarker { }
}

namespace CALBETEC.Mercury.Components.Common
{
    internal static class NamespaceMarker { }
}

namespace CALBETEC.Mercury.Business
{
    internal static class NamespaceMarker { }
}

namespace CALBETEC.Mercury.WebServices.Util
{
    internal static class NamespaceMarker { }
}

namespace CALBETEC.Mercury.Components.StoreDataAccess
{
    internal static class NamespaceMarker { }
}
