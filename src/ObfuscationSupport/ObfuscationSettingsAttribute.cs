/*
 * Defines an attribute with four settings that can be applied several times per target and is not
 * inherited. The instance constructor first calls RuntimeInitializer.EnsureInitialized, then sets
 * all three bool flags to true and Feature to an empty string. The static constructor runs a check
 * before any instance exists.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using IntegrityChecks;
using RuntimeSupport;
using TypeResolution;
namespace ObfuscationSupport
{
	[ComVisible(true)]
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = true, Inherited = false)]
	sealed class ObfuscationSettingsAttribute : Attribute
	{
		bool stripAfterObfuscation;

		bool exclude;

		bool applyToMembers;

		string feature;

		public bool StripAfterObfuscation
		{
			get { return stripAfterObfuscation; }
			set { stripAfterObfuscation = value; }
		}

		public bool Exclude
		{
			get { return exclude; }
			set { exclude = value; }
		}

		public string Feature
		{
			get { return feature; }
			set { feature = value; }
		}

		public bool ApplyToMembers
		{
			get { return applyToMembers; }
			set { applyToMembers = value; }
		}

		public ObfuscationSettingsAttribute()
		{
			RuntimeInitializer.EnsureInitialized();
			stripAfterObfuscation = true;
			exclude = true;
			applyToMembers = true;
			feature = "";
		}

		/// <summary>
		/// Compares a digest of the Base64 public key token of the assembly that owns the resolved
		/// type with a stored value. On a mismatch, OnTampered is called in a loop that never
		/// exits, so type initialization never completes.
		/// </summary>
		static ObfuscationSettingsAttribute()
		{
			if (IntegrityGuard.ComputeDigest(Convert.ToBase64String(Type.GetTypeFromHandle(TypeHandleResolver.Resolve(33554594)).Assembly.GetName().GetPublicKeyToken()), "FQtBrsBBOs") != "oIG37/AISrYCKaI26aaG+EVkH63fIJms8o0Wcw9a458=")
			{
				while (true)
				{
					IntegrityGuard.OnTampered();
				}
			}
		}
	}
}
