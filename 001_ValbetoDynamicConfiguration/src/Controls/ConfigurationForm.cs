/*
 * Templated ASP.NET control that renders a configuration's property groups, either as tabs inside
 * a TabbedPanes control or as plain container controls. Data binding clears the children and
 * rebuilds them. For each visible group it emits a header template, then the group's loose
 * properties and subgroups interleaved by OrderNumber, then a footer template. Each template
 * instance is wrapped in a ConfigurationFormItem that carries its data item and index, and is
 * data-bound as soon as it is added. Commit pushes values from the registered property controls
 * into ConfigurationData, runs its rules, optionally commits the store, and rebinds the controls.
 * Appearance settings live in ViewState, while ConfigurationData is a plain field.
 */
using System;
using System.Security.Permissions;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Collections.Generic;
using Valbeto.DynamicConfiguration.Components;
using Valbeto.Glow;

namespace Valbeto.DynamicConfiguration.Controls
{
	/// <summary>
	/// Nested markup elements are parsed as properties, such as the templates and pane lists,
	/// rather than as child controls.
	/// </summary>
	[ParseChildren( true )]
	public class ConfigurationForm : Control, INamingContainer, IDataItemsContainer
	{

		/// <summary>
		/// Naming container for one template instance, so binding expressions inside the template
		/// can reach the group, subgroup or property through DataItem. This form always passes the
		/// same value for DataItemIndex and DisplayIndex.
		/// </summary>
		public class ConfigurationFormItem : Control, IDataItemContainer, INamingContainer
		{
			private object _dataItem;
			private int _dataItemIndex;
			private int _displayIndex;

			public ConfigurationFormItem(object dataItem, int dataItemIndex, int displayIndex)
			{
				_dataItem = dataItem;
				_dataItemIndex = dataItemIndex;
				_displayIndex = displayIndex;
			}

			public object DataItem
			{
				get
				{
					return _dataItem;
				}
			}

			public int DataItemIndex
			{
				get
				{
					return _dataItemIndex;
				}
			}

			public int DisplayIndex
			{
				get
				{
					return _displayIndex;
				}
			}
		}

		/// <summary>
		/// Created lazily, and only in tab mode, then reused across rebuilds.
		/// </summary>
		private Valbeto.Glow.TabbedPanes _tabPanes;
		/// <summary>
		/// Position at which group panes are inserted, after the prepended panes and before the
		/// appended ones. It advances by one for each group added.
		/// </summary>
		private int _insertTabIndex;
		private ITemplate _propertyFormGroupHeaderTemplate;
		private ITemplate _propertyFormSubGroupHeaderTemplate;
		private ITemplate _propertyFormPropertyTemplate;
		private ITemplate _propertyFormSubGroupFooterTemplate;
		private ITemplate _propertyFormGroupFooterTemplate;
		private List<TabbedPane> _prependedTabbedPanes = null;
		private List<TabbedPane> _appendedTabbedPanes = null;

		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DefaultValue((string)null)]
		[Browsable(false)]
		public virtual ITemplate PropertyFormGroupHeaderTemplate
		{
			get
			{
				return _propertyFormGroupHeaderTemplate;
			}
			set
			{
				_propertyFormGroupHeaderTemplate = value;
			}
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DefaultValue((string)null)]
		[Browsable(false)]
		public virtual ITemplate PropertyFormSubGroupHeaderTemplate
		{
			get
			{
				return _propertyFormSubGroupHeaderTemplate;
			}
			set
			{
				_propertyFormSubGroupHeaderTemplate = value;
			}
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DefaultValue((string)null)]
		[Browsable(false)]
		public virtual ITemplate PropertyFormPropertyTemplate
		{
			get
			{
				return _propertyFormPropertyTemplate;
			}
			set
			{
				_propertyFormPropertyTemplate = value;
			}
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DefaultValue((string)null)]
		[Browsable(false)]
		public virtual ITemplate PropertyFormSubGroupFooterTemplate
		{
			get
			{
				return _propertyFormSubGroupFooterTemplate;
			}
			set
			{
				_propertyFormSubGroupFooterTemplate = value;
			}
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DefaultValue((string)null)]
		[Browsable(false)]
		public virtual ITemplate PropertyFormGroupFooterTemplate
		{
			get
			{
				return _propertyFormGroupFooterTemplate;
			}
			set
			{
				_propertyFormGroupFooterTemplate = value;
			}
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DefaultValue((string)null)]
		[Browsable(false)]
		public virtual List<TabbedPane> PrependedTabbedPanes
		{
			get { return _prependedTabbedPanes; }
			set { _prependedTabbedPanes = value; }
		}

		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DefaultValue((string)null)]
		[Browsable(false)]
		public virtual List<TabbedPane> AppendedTabbedPanes
		{
			get { return _appendedTabbedPanes; }
			set { _appendedTabbedPanes = value; }
		}


		/// <summary>
		/// EnsureChildControls makes sure the pane container exists first. When groups are not
		/// rendered in tabs, the call does nothing.
		/// </summary>
		public void SelectTab(TabbedPaneTab tab)
		{
			EnsureChildControls();

			if (_tabPanes != null)
				_tabPanes.SelectedTab = tab;
		}

		/// <summary>
		/// Example: with two prepended panes and one appended pane, _insertTabIndex becomes 2, and
		/// groups A and B are later inserted at 2 and 3, giving P1, P2, A, B, X.
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			if (RenderGroupsInTabs)
			{
				// Clearing the reused container stops the prepended and appended panes from being
				// added twice when the hierarchy is rebuilt.
				if (_tabPanes == null)
					_tabPanes = new Valbeto.Glow.TabbedPanes();
				else
					_tabPanes.Panes.Clear();

				Controls.Add(_tabPanes);

				if (PrependedTabbedPanes != null)
					foreach (TabbedPane pane in PrependedTabbedPanes)
						_tabPanes.Panes.Add(pane);

				_insertTabIndex = _tabPanes.Panes.Count;

				if (AppendedTabbedPanes != null)
					foreach (TabbedPane pane in AppendedTabbedPanes)
						_tabPanes.Panes.Add(pane);
			}
		}

		/// <summary>
		/// The order matters. Children are cleared, then rebuilt, then ChildControlsCreated is set
		/// to true so that a later EnsureChildControls does not call CreateChildControls again and
		/// clear the group panes just added.
		/// </summary>
		protected override void OnDataBinding(EventArgs e)
		{
			base.OnDataBinding (e);

			Controls.Clear();
			ClearChildControlState();

			CreateControlHierarchy();

			ChildControlsCreated = true;
		}

		protected virtual void CreateControlHierarchy()
		{
			// Called directly because Controls has just been cleared. This recreates the pane
			// container and records the insert index before any group pane is added.
			CreateChildControls();

			if (ConfigurationData != null && ConfigurationData.PropertyGroups != null)
			{
				if (RenderGroupsInTabs)
				{
					_tabPanes.EnableResizing = EnableResizing;
					_tabPanes.PanesCssClass = PanesCssClass;
					_tabPanes.TabCssClasses = TabCssClasses;
					_tabPanes.TabHoverCssClasses = TabHoverCssClasses;
					_tabPanes.TabSelectedCssClasses = TabSelectedCssClasses;
					_tabPanes.TabSetCssClass = TabSetCssClass;
				}

				Control parent;
				// Starts at -1 and advances only for visible groups, so the first visible group
				// gets index 0 whatever hidden groups come before it.
				int groupIndex = -1;
				foreach (PropertyGroup group in ConfigurationData.PropertyGroups)
				{
					if (group.Visible)
					{
						groupIndex++;
						parent = null;

						if (RenderGroupsInTabs)
						{
							TabbedPane pane = new TabbedPane();
							// AddAt keeps the groups in order between the prepended and appended
							// panes.
							_tabPanes.Panes.AddAt(_insertTabIndex++, pane);
							pane.Tab = new TabbedPaneTab(ConfigurationData.GetResourceOrText(group.ResourceName, group.ResourceFile, group.Text));
							parent = pane.Content = new Control();
						}
						else
						{
							parent = new Control();
							Controls.Add(parent);
						}

						// The header item gets the group itself as its DataItem and the
						// visible-group index.
						if (PropertyFormGroupHeaderTemplate != null)
						{
							ConfigurationFormItem item = new ConfigurationFormItem(group, groupIndex, groupIndex);
							PropertyFormGroupHeaderTemplate.InstantiateIn(item);
							parent.Controls.Add(item);
							item.DataBind();
						}

						// Properties and subgroups are emitted only when a property template
						// exists. Without it, subgroup headers and footers are not rendered
						// either.
						if (PropertyFormPropertyTemplate != null)
						{
							int propertyIndex = 0;
							int propertySubGroupIndex = 0;
							// displayIndex is shared by loose properties and properties inside
							// subgroups and counts only visible ones. displaySubGroupIndex counts
							// only rendered subgroups.
							int displayIndex = -1;
							int displaySubGroupIndex = -1;
							// Two-cursor merge over the loose properties and the subgroups, each
							// taken in its stored order. Example: properties with orders 1 and 5
							// and a subgroup with order 3 give property 1, then the subgroup with
							// its properties, then property 5.
							while ((group.Properties != null && propertyIndex < group.Properties.Count) ||
								(group.PropertySubGroups != null && propertySubGroupIndex < group.PropertySubGroups.Count))
							{
								if (group.Properties != null && propertyIndex < group.Properties.Count && group.PropertySubGroups != null && propertySubGroupIndex < group.PropertySubGroups.Count)
								{
									// Strict less-than means that on equal order numbers the
									// subgroup is emitted before the property.
									if (group.Properties[propertyIndex].OrderNumber < group.PropertySubGroups[propertySubGroupIndex].OrderNumber)
									{
										if (group.Properties[propertyIndex].Visible)
										{
											displayIndex++;
											ConfigurationFormItem item = new ConfigurationFormItem(group.Properties[propertyIndex], displayIndex, displayIndex);
											PropertyFormPropertyTemplate.InstantiateIn(item);
											parent.Controls.Add(item);
											item.DataBind();
										}

										propertyIndex++;
									}
									else
									{
										// A subgroup with null Properties is skipped entirely,
										// header and footer included, and does not advance
										// displaySubGroupIndex.
										if (group.PropertySubGroups[propertySubGroupIndex].Visible && group.PropertySubGroups[propertySubGroupIndex].Properties != null)
										{
											displaySubGroupIndex++;

											if (PropertyFormSubGroupHeaderTemplate != null)
											{
												ConfigurationFormItem item = new ConfigurationFormItem(group.PropertySubGroups[propertySubGroupIndex], displaySubGroupIndex, displaySubGroupIndex);
												PropertyFormSubGroupHeaderTemplate.InstantiateIn(item);
												parent.Controls.Add(item);
												item.DataBind();
											}

											foreach (Property property in group.PropertySubGroups[propertySubGroupIndex].Properties)
											{
												if (property.Visible)
												{
													displayIndex++;
													ConfigurationFormItem item = new ConfigurationFormItem(property, displayIndex, displayIndex);
													PropertyFormPropertyTemplate.InstantiateIn(item);
													parent.Controls.Add(item);
													item.DataBind();
												}
											}


											if (PropertyFormSubGroupFooterTemplate != null)
											{
												ConfigurationFormItem item = new ConfigurationFormItem(group.PropertySubGroups[propertySubGroupIndex], displaySubGroupIndex, displaySubGroupIndex);
												PropertyFormSubGroupFooterTemplate.InstantiateIn(item);
												parent.Controls.Add(item);
												item.DataBind();
											}
										}

										propertySubGroupIndex++;
									}
								}
								else if (group.Properties != null && propertyIndex < group.Properties.Count)
								{
									if (group.Properties[propertyIndex].Visible)
									{
										displayIndex++;
										ConfigurationFormItem item = new ConfigurationFormItem(group.Properties[propertyIndex], displayIndex, displayIndex);
										PropertyFormPropertyTemplate.InstantiateIn(item);
										parent.Controls.Add(item);
										item.DataBind();
									}

									propertyIndex++;
								}
								else if (group.PropertySubGroups != null)
								{
									if (group.PropertySubGroups[propertySubGroupIndex].Visible && group.PropertySubGroups[propertySubGroupIndex].Properties != null)
									{
										displaySubGroupIndex++;

										if (PropertyFormSubGroupHeaderTemplate != null)
										{
											ConfigurationFormItem item = new ConfigurationFormItem(group.PropertySubGroups[propertySubGroupIndex], displaySubGroupIndex, displaySubGroupIndex);
											PropertyFormSubGroupHeaderTemplate.InstantiateIn(item);
											parent.Controls.Add(item);
											item.DataBind();
										}

										foreach (Property property in group.PropertySubGroups[propertySubGroupIndex].Properties)
										{
											if (property.Visible)
											{
												displayIndex++;
												ConfigurationFormItem item = new ConfigurationFormItem(property, displayIndex, displayIndex);
												PropertyFormPropertyTemplate.InstantiateIn(item);
												parent.Controls.Add(item);
												item.DataBind();
											}
										}

										if (PropertyFormSubGroupFooterTemplate != null)
										{
											ConfigurationFormItem item = new ConfigurationFormItem(group.PropertySubGroups[propertySubGroupIndex], displaySubGroupIndex, displaySubGroupIndex);
											PropertyFormSubGroupFooterTemplate.InstantiateIn(item);
											parent.Controls.Add(item);
											item.DataBind();
										}
									}

									propertySubGroupIndex++;
								}
							}
						}

						// The footer gets the same group and index as the header.
						if (PropertyFormGroupFooterTemplate != null)
						{
							ConfigurationFormItem item = new ConfigurationFormItem(group, groupIndex, groupIndex);
							PropertyFormGroupFooterTemplate.InstantiateIn(item);
							parent.Controls.Add(item);
							item.DataBind();
						}
					}
				}
			}
		}

		/// <summary>
		/// The setter stores the result of Clone rather than the caller's instance, so later
		/// changes to the caller's object are not seen here. Commit writes into this stored copy,
		/// which the getter returns.
		/// </summary>
		public ConfigurationDataBase ConfigurationData
		{
			get
			{
				return _configurationData;
			}
			set
			{
				_configurationData = value == null ? null : value.Clone();
			}
		}

		/// <summary>
		/// Defaults to true when unset. It is read by CreateChildControls, so set it before
		/// binding.
		/// </summary>
		public bool RenderGroupsInTabs
		{
			get
			{
				object o = ViewState["RenderGroupsInTabs"];
				return o == null ? true : (bool)o;
			}
			set
			{
				ViewState["RenderGroupsInTabs"] = value;
			}
		}

		public bool EnableResizing
		{
			get
			{
				object o = ViewState["EnableResizing"];
				return o == null ? true : (bool)o;
			}
			set
			{
				ViewState["EnableResizing"] = value;
			}
		}

		/// <summary>
		/// This and the other tab CSS settings are copied onto the pane container only while the
		/// hierarchy is built, so changing them after binding takes effect only after the next
		/// rebind.
		/// </summary>
		public string PanesCssClass
		{
			get
			{
				return (string)ViewState["PanesCssClass"] ?? string.Empty;
			}
			set
			{
				ViewState["PanesCssClass"] = value;
			}
		}

		public string TabCssClasses
		{
			get
			{
				return (string)ViewState["TabCssClasses"] ?? string.Empty;
			}
			set
			{
				ViewState["TabCssClasses"] = value;
			}
		}

		public string TabHoverCssClasses
		{
			get
			{
				return (string)ViewState["TabHoverCssClasses"] ?? string.Empty;
			}
			set
			{
				ViewState["TabHoverCssClasses"] = value;
			}
		}

		public string TabSelectedCssClasses
		{
			get
			{
				return (string)ViewState["TabSelectedCssClasses"] ?? string.Empty;
			}
			set
			{
				ViewState["TabSelectedCssClasses"] = value;
			}
		}

		public string TabSetCssClass
		{
			get
			{
				return (string)ViewState["TabSetCssClass"] ?? string.Empty;
			}
			set
			{
				ViewState["TabSetCssClass"] = value;
			}
		}


		/// <summary>
		/// Each error message defaults to "*". The GUID control, for example, reads
		/// InvalidGuidErrorMessage when it creates its validator.
		/// </summary>
		public string InvalidIntErrorMessage
		{
			get
			{
				return (string)ViewState["InvalidIntErrorMessage"] ?? "*";
			}
			set
			{
				ViewState["InvalidIntErrorMessage"] = value;
			}
		}

		public string InvalidDoubleErrorMessage
		{
			get
			{
				return (string)ViewState["InvalidDoubleErrorMessage"] ?? "*";
			}
			set
			{
				ViewState["InvalidDoubleErrorMessage"] = value;
			}
		}

		public string InvalidDateErrorMessage
		{
			get
			{
				return (string)ViewState["InvalidDateErrorMessage"] ?? "*";
			}
			set
			{
				ViewState["InvalidDateErrorMessage"] = value;
			}
		}

		public string InvalidTimeErrorMessage
		{
			get
			{
				return (string)ViewState["InvalidTimeErrorMessage"] ?? "*";
			}
			set
			{
				ViewState["InvalidTimeErrorMessage"] = value;
			}
		}

		public string InvalidDateTimeErrorMessage
		{
			get
			{
				return (string)ViewState["InvalidDateTimeErrorMessage"] ?? "*";
			}
			set
			{
				ViewState["InvalidDateTimeErrorMessage"] = value;
			}
		}

		public string InvalidGuidErrorMessage
		{
			get
			{
				return (string)ViewState["InvalidGuidErrorMessage"] ?? "*";
			}
			set
			{
				ViewState["InvalidGuidErrorMessage"] = value;
			}
		}

		public string InvalidColorErrorMessage
		{
			get
			{
				return (string)ViewState["InvalidColorErrorMessage"] ?? "*";
			}
			set
			{
				ViewState["InvalidColorErrorMessage"] = value;
			}
		}

		public string InvalidUrlErrorMessage
		{
			get
			{
				return (string)ViewState["InvalidUrlErrorMessage"] ?? "*";
			}
			set
			{
				ViewState["InvalidUrlErrorMessage"] = value;
			}
		}

		/// <summary>
		/// Commits the values of all of the <see cref="PropertyControl">property controls</see>
		/// on this configuration form to the <see cref="ConfigurationData" />.
		/// </summary>
		public void Commit()
		{
			// Also commits the underlying data store.
			Commit(true);
		}

		/// <summary>
		/// Commits the values of all of the <see cref="PropertyControl">property controls</see>
		/// on this configuration form to the <see cref="ConfigurationData" />.
		/// </summary>
		/// <param name="commitConfigurationData">Indicates whether to commit the data store managed by the configuration data after setting committing property control values</param>
		public void Commit(bool commitConfigurationData)
		{
			if (ConfigurationData == null || ConfigurationData.PropertyGroups == null)
				return;

			PropertyControl c;
			foreach (PropertyGroup group in ConfigurationData.PropertyGroups)
			{
				foreach (Property p in group.GetAllProperties())
				{
					c = PropertyControl.GetRegisteredPropertyControl(Page, p);

					if (c != null)
						c.CommitValue();
				}
			}

			ConfigurationData.ProcessRules();

			if (commitConfigurationData)
				ConfigurationData.Commit();

			ReloadControlValuesFromConfigurationData();
		}

		/// <summary>
		/// Rebinds each registered control with DataBind(true). Nothing happens when there is no
		/// data or no groups.
		/// </summary>
		public void ReloadControlValuesFromConfigurationData()
		{
			if (ConfigurationData == null || ConfigurationData.PropertyGroups == null)
				return;

			PropertyControl c;
			foreach (PropertyGroup group in ConfigurationData.PropertyGroups)
			{
				foreach (Property p in group.GetAllProperties())
				{
					c = PropertyControl.GetRegisteredPropertyControl(Page, p);

					if (c != null)
						c.DataBind(true);
				}
			}
		}

		#region IDataItemsContainer Members
		/// <summary>
		/// ConfigurationData is checked before the form itself. The method returns null when
		/// neither is a T, for example GetDataItem&lt;ConfigurationDataBase&gt;() returns the data
		/// and GetDataItem&lt;Control&gt;() returns this form.
		/// </summary>
		public T GetDataItem<T>() where T : class
		{
			if (ConfigurationData is T)
				return ConfigurationData as T;

			if (this is T)
				return this as T;

			return null;
		}
		#endregion

		private ConfigurationDataBase _configurationData;
	}
}
