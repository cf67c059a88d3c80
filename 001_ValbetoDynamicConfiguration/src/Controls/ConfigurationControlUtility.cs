 /*
  * Finds the data object bound to an enclosing container of a web control by walking up the
  * control tree. GetParentDataContainer climbs parents until it meets a control implementing
  * IDataItemContainer or IDataItemsContainer. GetCurrentBoundObject and GetBindingControl repeat
  * that climb from each container found until one yields an object of the requested type,
  * returning the object or its container control. The typed getters are thin wrappers over
  * GetCurrentBoundObject, and Instance() hands out one shared object created in the static
  * constructor.
  */
 using Valbeto.DynamicConfiguration.Components;
 using Valbeto.Glow;
 using System.Web.UI;

 namespace Valbeto.DynamicConfiguration.Controls
 {
	public class ConfigurationControlUtility
	{
		/// <summary>
		/// Wraps a control already known to be a data container and pulls a bound object of a
		/// requested type out of it.
		/// </summary>
		protected class DataContainer
		{
			private Control _control;
			
			public Control Control
			{
				get { return _control; }
			}

			private DataContainer(Control control)
			{
				_control = control;
			}

			/// <summary>
			/// Tries the single DataItem first, then asks an IDataItemsContainer for an item of
			/// type T; returns null when neither yields one.
			/// </summary>
			public T GetObject<T>() where T : class
			{
				if (_control is IDataItemContainer)
				{
					IDataItemContainer container = (IDataItemContainer)_control;
					if (container.DataItem is T)
						return (T)container.DataItem;
				}

				if (_control is IDataItemsContainer)
				{
					IDataItemsContainer container = (IDataItemsContainer)_control;
					
					T item = container.GetDataItem<T>();
					if (item != null)
						return item;
				}

				return default(T);
			}

			/// <summary>
			/// Returns null instead of wrapping a non-container, and the callers' loops use that
			/// null as their signal to stop climbing.
			/// </summary>
			public static DataContainer GetDataContainer(Control control)
			{
				if (control is IDataItemContainer || control is IDataItemsContainer)
					return new DataContainer(control);

				return null;
			}
		}

		#region Singleton Support
		
		private static ConfigurationControlUtility _controlUtility;

		/// <summary>
		/// Protected, so subclasses can exist, but Instance() only ever returns the base-class
		/// object built in the static constructor.
		/// </summary>
		protected ConfigurationControlUtility()
		{
		}

		static ConfigurationControlUtility()
		{
			_controlUtility = new ConfigurationControlUtility();
		}

		public static ConfigurationControlUtility Instance()
		{
			return _controlUtility;
		}
		
		#endregion
		
		#region Methods

		public virtual ConfigurationDataBase GetCurrentConfigurationData(Control currentControl)
		{
			return GetCurrentBoundObject<ConfigurationDataBase>(currentControl);
		}

		public virtual PropertyGroup GetCurrentPropertyGroup(Control currentControl)
		{
			return GetCurrentBoundObject<PropertyGroup>(currentControl);
		}

		public virtual PropertySubGroup GetCurrentPropertySubGroup(Control currentControl)
		{
			return GetCurrentBoundObject<PropertySubGroup>(currentControl);
		}

		public virtual Property GetCurrentProperty(Control currentControl)
		{
			return GetCurrentBoundObject<Property>(currentControl);
		}

		public virtual ConfigurationForm GetCurrentConfigurationForm(Control currentControl)
		{
			return GetCurrentBoundObject<ConfigurationForm>(currentControl);
		}

		public virtual T GetCurrentBoundObject<T>(Control currentControl) where T : class
		{
			DataContainer dataContainer = GetParentDataContainer(currentControl);

			// The search starts at the parent, never at the control itself, and the nearest
			// container holding a T wins.
			while (dataContainer != null)
			{
				if (dataContainer.GetObject<T>() != null)
					return dataContainer.GetObject<T>();

				// Climbing resumes from the container's own control, so its ancestors are searched
				// next.
				dataContainer = GetParentDataContainer(dataContainer.Control);
			}

			return null;
		}

		protected virtual DataContainer GetParentDataContainer(Control currentControl)
		{
			DataContainer dataContainer = null;
			
			if (currentControl != null)
			{
				// The loop ends at the tree root or once a Page has been reached; a parent that is
				// a Page is still checked as a container before stopping.
				while (currentControl.Parent != null && !(currentControl is Page))
				{
					currentControl = currentControl.Parent;
					dataContainer = DataContainer.GetDataContainer(currentControl);

					if (dataContainer != null)
						return dataContainer;
				}
			}

			return null;
		}

		/// <summary>
		/// Same outward walk as GetCurrentBoundObject, but returns the container control that holds
		/// the T rather than the object itself.
		/// </summary>
		public virtual Control GetBindingControl<T>(Control currentControl) where T : class
		{
			DataContainer dataContainer = GetParentDataContainer(currentControl);

			while (dataContainer != null)
			{
				if (dataContainer.GetObject<T>() != null)
					return dataContainer.Control;

				dataContainer = GetParentDataContainer(dataContainer.Control);
			}

			return null;
		}

		public Control FindControl(Control currentControl, string id)
		{
			return WebControlUtils.FindControl(currentControl, id);
		}

		#endregion
	}
 }
