using EIBA.Interop.EtecHawk;

namespace Braroren.OptimizeDownload.Plugin
{
	/// <summary>
	/// The start of a resource: its address space, for the object-based spaces the interface
	/// object and property, and the start address.
	/// </summary>
	public class ResourceLocation
	{
		private readonly AddressSpace _addressSpace;
		private readonly ushort _interfaceObjectRef;
		private readonly ushort _propertyId;
		private readonly uint _startAddress;

		public ResourceLocation(
			AddressSpace addressSpace,
			ushort interfaceObjectRef,
			ushort propertyId,
			uint startAddress
			)
		{
			this._addressSpace = addressSpace;
			this._interfaceObjectRef = interfaceObjectRef;
			this._propertyId = propertyId;
			this._startAddress = startAddress;
		}

		/// <summary>
		/// Creates a location with object and property 0.
		/// </summary>
		public ResourceLocation(
			AddressSpace addressSpace,
			uint startAddress
			) : this(addressSpace, 0, 0, startAddress)
		{
		}

		/// <summary>
		/// Creates a location from the host's address space.
		/// </summary>
		public ResourceLocation(
			ADDRESS_SPACE addressSpace,
			ushort interfaceObjectRef,
			ushort propertyId,
			uint startAddress
			) : this((AddressSpace)addressSpace, interfaceObjectRef, propertyId, startAddress)
		{
		}

		/// <summary>
		/// The address space.
		/// </summary>
		public AddressSpace AddressSpace { get { return _addressSpace; } }
		/// <summary>
		/// The interface object.
		/// </summary>
		public ushort InterfaceObjectRef { get { return _interfaceObjectRef; } }
		/// <summary>
		/// The property.
		/// </summary>
		public ushort PropertyID { get { return _propertyId; } }
		/// <summary>
		/// The start address.
		/// </summary>
		public uint StartAddress { get { return _startAddress; } }

		/// <summary>
		/// Returns whether another location lies in the same address space. For the spaces that
		/// are addressed within an object and property, these must match as well.
		/// </summary>
		public bool EqualAddressSpace(ResourceLocation other)
		{
			if (AddressSpace != other.AddressSpace)
			{
				return false;
			}

			if (AddressSpace == AddressSpace.SystemProperty
			|| AddressSpace == AddressSpace.AppProperty
			|| AddressSpace == AddressSpace.RelativeMemory)
			{
				return InterfaceObjectRef == other.InterfaceObjectRef
				&& PropertyID == other.PropertyID;
			}

			return true;
		}

		/// <summary>
		/// Gives the address space as a short readable string, e.g. <code>Mem</code> or
		/// <code>AppProp3.52</code> for object 3, property 52.
		/// </summary>
		public string FormatAddressSpace()
		{
			switch (AddressSpace)
			{
				case AddressSpace.StandardMemory:
					return "Mem";
				case AddressSpace.RelativeMemory:
					return string.Format("Rel{0}.{1}", InterfaceObjectRef, PropertyID);
				case AddressSpace.SystemProperty:
					return string.Format("SysProp{0}.{1}", InterfaceObjectRef, PropertyID);
				case AddressSpace.AppProperty:
					return string.Format("AppProp{0}.{1}", InterfaceObjectRef, PropertyID);
				default:
					return ((int)AddressSpace).ToString();
			}
		}

		/// <summary>
		/// Converts this object into a readable string, like a one-byte range: <code>Mem[$4010]</code>.
		/// </summary>
		public override string ToString()
		{
			return new HawkImageRange(this, 1).ToString();
		}

		/// <summary>
		/// Clones this <code>ResourceLocation</code>.
		/// </summary>
		public ResourceLocation Clone()
		{
			return new ResourceLocation(AddressSpace, InterfaceObjectRef, PropertyID, StartAddress);
		}
	}
}
