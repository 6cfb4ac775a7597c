// Stand-in for the maker's UI helper library (Valmebex.UILibrary), which this repository does
// not hold: an enum value shown in a list by its translated name.
using System;
using System.Resources;

namespace Valmebex.UILibrary
{
	/// <summary>
	/// An enum value with the text a list shows for it.
	/// </summary>
	public class EnumUIObject
	{
		private string m_Text;

		public EnumUIObject(Enum a_Value, string a_Text)
		{
			Value = a_Value;
			m_Text = a_Text;
		}

		public Enum Value { get; private set; }

		public override string ToString()
		{
			return m_Text;
		}
	}

	public static class EnumExtensions
	{
		/// <summary>
		/// The resource named a_Prefix and the value's name, else the name itself.
		/// </summary>
		public static string ToTranslatedString(this Enum a_Value, Type a_EnumType, ResourceManager a_ResourceManager, string a_Prefix)
		{
			string name = Enum.GetName(a_EnumType, a_Value);
			return a_ResourceManager.GetString(a_Prefix + name) ?? name;
		}
	}
}
