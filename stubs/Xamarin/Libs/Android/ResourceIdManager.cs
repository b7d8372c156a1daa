// Stand-in for Mono.Android's Android.Runtime.ResourceIdManager: the generated Resource designer classes call it
// to renumber library resource ids; the phone stand-in has no Android resources, so there is nothing to renumber.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
