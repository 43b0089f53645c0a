// Stand-in for Mono.Android's Android.Runtime (not the real thing): the marker Xamarin puts on bound enum parameters.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
