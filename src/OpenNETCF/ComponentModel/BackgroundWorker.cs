/*
 * Supporting types for background work and component licensing. DoWorkEventArgs carries a fixed
 * argument, a writable result and the inherited Cancel flag. LicenseManager reads the
 * LicenseProviderAttribute declared on a type and creates that provider with its parameterless
 * constructor. It then asks the provider for a License for the calling assembly and reports
 * whether that license is valid. LicenseProvider and License are the abstract pieces a provider
 * supplies.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace OpenNETCF.ComponentModel
{
    public class DoWorkEventArgs : CancelEventArgs
    {       

        // Fields
        private readonly object mArgument;
        private object mResult;

        // Methods
        public DoWorkEventArgs(object aArgument) { mArgument = aArgument; }
       
        // Properties
        public object Argument { get { return mArgument; } }
        public object Result { get { return mResult; } set { mResult = value; } }
    }

	public class InvalidEnumArgumentException : ArgumentException 
	{
        public InvalidEnumArgumentException()
        {
        }

        public InvalidEnumArgumentException(string message)
            : base(message)
        {
        }

        public InvalidEnumArgumentException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// The message shows the value in the current culture and the enum type's short name;
        /// argumentName also becomes ParamName.
        /// </summary>
        public InvalidEnumArgumentException(string argumentName, int invalidValue, Type enumClass)
            : base(string.Format("The value of argument '{0}' ({1}) is invalid for Enum type '{2}'.", new object[] { argumentName, invalidValue.ToString(CultureInfo.CurrentCulture), enumClass.Name }), argumentName)
        {
        }
	}

	public abstract class License
	{
		protected License()
		{
		}

		public abstract string LicenseKey
		{
			get;
		}

		public abstract void Dispose();

		public abstract bool IsValid
		{
			get;
		}
	}

	internal class LicenseException: Exception
	{
		private const string m_licenseKeyMessage = "License key format is invalid.";
		// Methods
		public LicenseException()
			:base("License key format is invalid.")
		{

		}

		public LicenseException(string message)
			:base(message)
		{

		}

	}

	public class LicenseManager
	{
		// Fields
		private static Hashtable assemblies;

		public LicenseManager()
		{
		}

		// Methods
		private static void CacheAssembly(Type type)
		{
			if (assemblies == null)
            {
				assemblies = new Hashtable();
            }

			// Inside CacheAssembly, this yields the assembly of the method that called
			// CacheAssembly.
			Assembly asm = Assembly.GetCallingAssembly();
			assemblies[type] = asm;
		}

		/// <summary>
		/// Passes true for allowExceptions. The caller receives the license even when it is invalid
		/// and must dispose it; returns false when no license is produced.
		/// </summary>
		public static bool IsValid(Type type, out License license)
		{
            // Taken here rather than in ValidateInternal so the provider sees the caller's
            // assembly, not this one.
            Assembly asm = Assembly.GetCallingAssembly();
			LicenseManager.ValidateInternal(type, asm, true, out license);
			if (license != null) return license.IsValid;

			return false;
		}

		public static License Validate(Type type)
		{
            License local;
			Assembly asm = Assembly.GetCallingAssembly();
            LicenseManager.ValidateInternal(type, asm, true, out local);
            return local;
		}

		/// <summary>
		/// Passes false for allowExceptions, and disposes the license here because it is not handed
		/// back.
		/// </summary>
		public static bool IsValid(Type type)
		{
			License license;
            Assembly asm = Assembly.GetCallingAssembly();
            bool flag = LicenseManager.ValidateInternal(type, asm, false, out license);
            if (license != null)
            {
                license.Dispose();
                license = null;
            }
            return flag;
		}

		/// <summary>
		/// Only an attribute declared on the type itself counts, since inherited attributes are not
		/// searched; no attribute or a null provider type yields a null license and false.
		/// </summary>
		private static bool ValidateInternal(Type type, Assembly typeAssembly, bool allowExceptions, out License license)
		{

			LicenseProvider provider = null;
            LicenseProviderAttribute attr = (LicenseProviderAttribute)Attribute.GetCustomAttribute(type, typeof(LicenseProviderAttribute), false);
			if (attr != null)
			{
				Type provType = attr.LicenseProvider;
				if (provType != null)
				{
					provider = (LicenseProvider)Activator.CreateInstance(provType);
				}
			}

			license = null;
			
			if (provider != null)
			{
				license = provider.GetLicense(type, typeAssembly, attr.ResourceType, allowExceptions);
			}

			return license != null && license.IsValid;
		}
	}

	public abstract class LicenseProvider
	{
		protected LicenseProvider()
		{

		}

		public abstract License GetLicense(Type type, Assembly typeAssembly, LicenseResourceType resourceType, bool allowExceptions);
	}
}
