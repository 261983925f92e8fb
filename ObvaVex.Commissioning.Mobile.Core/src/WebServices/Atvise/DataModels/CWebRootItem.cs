/*
 * Describes the XML shape of an item tree. A root "item" element has a separator attribute,
 * optional "type" children and "item" children holding variable items. Each type holds category
 * items, and each category item holds more variable items. Every class inherits the name attribute
 * from the abstract CWebItem base. CWebVarItem.HasComplexType reads the variable's type attribute
 * and checks for a leading '#'.
 */
using System.Xml.Serialization;
using System;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels
{
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, TypeName="item")]
	public abstract partial class CWebItem
	{
		private string nameField;
		
		[System.Xml.Serialization.XmlAttributeAttribute("name")]
		public string Name
		{
			get
			{
				return this.nameField;
			}
			set
			{
				this.nameField = value;
			}
		}
	}

	[XmlTypeAttribute(AnonymousType = true, TypeName = "item")]
	[XmlRootAttribute(Namespace = "", IsNullable = false, ElementName = "item")]
	public partial class CWebRootItem : CWebItem
	{
		private CWebType[] typesField;
		private string separatorField;
		private CWebVarItem[] itemsField;

		/// <summary>
		/// IsNullable lets a null entry in the array serialize as a nil "type" element instead of
		/// being skipped.
		/// </summary>
		[XmlElementAttribute("type", IsNullable=true)]
		public CWebType[] Types
		{
			get
			{
				return this.typesField;
			}
			set
			{
				this.typesField = value;
			}
		}

		[XmlAttributeAttribute("separator")]
		public string Separator
		{
			get
			{
				return this.separatorField;
			}
			set
			{
				this.separatorField = value;
			}
		}

		/// <summary>
		/// Shares the element name "item" with the root, so nesting alone tells a variable item
		/// from the root.
		/// </summary>
		[XmlElementAttribute("item")]
		public CWebVarItem[] Items
		{
			get
			{
				return this.itemsField;
			}
			set
			{
				this.itemsField = value;
			}
		}
	}

	[XmlTypeAttribute(AnonymousType = true)]
	public partial class CWebType : CWebItem
	{
		private CWebVariableCategoryItem[] itemField;

		[XmlElementAttribute("item")]
		public CWebVariableCategoryItem[] item
		{
			get
			{
				return this.itemField;
			}
			set
			{
				this.itemField = value;
			}
		}
	}

	public partial class CWebVariableCategoryItem : CWebItem
	{
		private CWebVarItem[] itemField;

		[XmlElementAttribute("item")]
		public CWebVarItem[] item
		{
			get
			{
				return this.itemField;
			}
			set
			{
				this.itemField = value;
			}
		}
	}

	public partial class CWebVarItem : CWebItem
	{
		private string typeField;

		[XmlAttributeAttribute("type")]
		public string Type
		{
			get
			{
				return this.typeField;
			}
			set
			{
				this.typeField = value;
			}
		}

		public bool HasComplexType()
		{
			// Needs the type attribute to have been set, because StartsWith on a null typeField
			// throws.
			return typeField.StartsWith("#");
		}
	}
}
