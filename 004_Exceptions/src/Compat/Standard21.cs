using System;

namespace System.Diagnostics.CodeAnalysis {
   /// <summary>
   /// Specifies that the return value is not <see langword="null"/> when the named parameter is not <see langword="null"/>.
   /// </summary>
   public sealed class NotNullIfNotNullAttribute : Attribute {
      
   /// <summary>
   /// initializes a new instance of the <see cref="NotNullIfNotNullAttribute"/> class.
   /// </summary>
   /// <param name="parameterName">
   /// The name of the parameter
   /// </param>
   public NotNullIfNotNullAttribute( string parameterName="" ) =>
         ParameterName = parameterName;
      /// <summary>
      /// gets the parameter name.
      /// </summary>
      
    public string ParameterName { get;}
}

   /// <summary>
   /// Specifies that the parameter is not <see langword="null"/> when the method returns <see cref="ReturnValue"/>.
   /// </summary>
   public sealed class NotNullWhenAttribute : Attribute {
      
   /// <summary>
   /// initializes a new instance of the <see cref="NotNullWhenAttribute"/> class.
   /// </summary>
   /// <param name="returnValue">
   /// The return value condition. If the method returns this value, the associated parameter is not <see langword="null"/>.
   /// </param>
   public NotNullWhenAttribute( bool returnValue ) =>
         ReturnValue = returnValue;
      
      /// <summary>
      /// gets the return value condition.
      /// </summary>
      public bool ReturnValue { get; }
}

   /// <summary>
   /// The compiler finds these attributes by full name, so the namespaces and names must stay as
   /// they are. Declaring them internal keeps them from clashing with other assemblies' copies.
   /// </summary>
   [AttributeUsage( AttributeTargets.Constructor, AllowMultiple = false, Inherited = false )]
   internal sealed class SetsRequiredMembersAttribute : Attribute {
   }


}


namespace System.Runtime.CompilerServices {
    using System;

    /// <summary>
    /// The compiler emits this together with CompilerFeatureRequired for members declared with
    /// required.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    internal sealed class RequiredMemberAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    internal sealed class CompilerFeatureRequiredAttribute : Attribute
    {
        /// <summary>
        /// Feature names are compared as text, so each value must equal its own name, which nameof
        /// guarantees.
        /// </summary>
        public const string RefStructs = nameof(RefStructs);
        public const string RequiredMembers = nameof(RequiredMembers);
        public CompilerFeatureRequiredAttribute(string featureName)
        {
            FeatureName = featureName;
        }

        public string FeatureName { get; }

        public bool IsOptional { get; init; }
    }
}

namespace System.Runtime.Versioning
{
   /// <summary>
   /// The platform name is dropped. These attributes carry no value at run time and only serve
   /// compile-time checks.
   /// </summary>
   [AttributeUsage(AttributeTargets.All, AllowMultiple=true)]
   public  class SupportedOSPlatformAttribute : Attribute{
      public SupportedOSPlatformAttribute( string v ) {
      }
}
   [AttributeUsage(AttributeTargets.All, AllowMultiple=true)]
   public  class UnsupportedOSPlatformAttribute : Attribute{
      public UnsupportedOSPlatformAttribute( string v ) {
      }
   }
   [AttributeUsage(AttributeTargets.All, AllowMultiple=true)]
   public  class SupportedOSPlatformGuardAttribute : Attribute{
      public SupportedOSPlatformGuardAttribute( string v ) {
      }
   }
   [AttributeUsage(AttributeTargets.All, AllowMultiple=true)]
   public  class UnsupportedOSPlatformGuardAttribute : Attribute{
      public UnsupportedOSPlatformGuardAttribute( string v ) {
      }
   }
}
