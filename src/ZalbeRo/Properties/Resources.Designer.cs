namespace Jalteren.ZalbeRo.Properties
{
	/// <summary>
	/// A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		internal Resources() {}

		/// <summary>
		/// Returns the cached ResourceManager instance used by this class.
		/// </summary>
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
					resourceMan = new global::System.Resources.ResourceManager("Jalteren.ZalbeRo.Properties.Resources", typeof(Resources).Assembly);
				return resourceMan;
			}
		}

		internal static string CancelButtonText
		{
			get { return ResourceManager.GetString("CancelButtonText"); }
		}

		internal static string Status_GettingObjects
		{
			get { return ResourceManager.GetString("Status_GettingObjects"); }
		}

		internal static string Status_LoadingAttributes
		{
			get { return ResourceManager.GetString("Status_LoadingAttributes"); }
		}

		internal static string Status_PointsFound
		{
			get { return ResourceManager.GetString("Status_PointsFound"); }
		}

		internal static string Status_LinesFound
		{
			get { return ResourceManager.GetString("Status_LinesFound"); }
		}

		internal static string Status_RegionsFound
		{
			get { return ResourceManager.GetString("Status_RegionsFound"); }
		}

		internal static string Status_RenderingObjects
		{
			get { return ResourceManager.GetString("Status_RenderingObjects"); }
		}

		internal static string Status_Done
		{
			get { return ResourceManager.GetString("Status_Done"); }
		}

		internal static string Status_AppendFileIndex
		{
			get { return ResourceManager.GetString("Status_AppendFileIndex"); }
		}

		internal static string Error_FileNotFound
		{
			get { return ResourceManager.GetString("Error_FileNotFound"); }
		}

		internal static string Error_FileCorrupt
		{
			get { return ResourceManager.GetString("Error_FileCorrupt"); }
		}

		internal static string Error_No_Shape_Data_Found
		{
			get { return ResourceManager.GetString("Error_No_Shape_Data_Found"); }
		}

		internal static string Error_No_Dataset_Found
		{
			get { return ResourceManager.GetString("Error_No_Dataset_Found"); }
		}

		internal static string Error_Points_Range_Invalid
		{
			get { return ResourceManager.GetString("Error_Points_Range_Invalid"); }
		}

		internal static string MessageCaption
		{
			get { return ResourceManager.GetString("MessageCaption"); }
		}

		internal static string JalterenURL
		{
			get { return ResourceManager.GetString("JalterenURL"); }
		}
	}
}
