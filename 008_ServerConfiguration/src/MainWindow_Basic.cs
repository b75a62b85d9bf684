using System;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using ESExportService.Classes;

namespace ServerConfiguration
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow
	{
		/// <summary>
		/// Changes the server from the Advanced UI to the Basic UI
		/// </summary>
		public void ShowBasic()
		{
			// ViewMode is set first because dataAgentEditor.UpdateMode later reads it; setting it
			// after would leave the editor in the previous mode.
			Globals.ViewMode = "basic";
			//set the main content grid columnspan
			MainContentGrid.SetValue(Grid.ColumnSpanProperty, 6);
			// Column 0 with span 6 lets the content fill the width the hidden tree and splitter
			// used to take.
			MainContentGrid.SetValue(Grid.ColumnProperty, 0);

			//if we have a data agent editor or a data agent application selected
			if (IsDataAgentOnly || ActiveObject != null && ActiveObject.GetType() == typeof(TM1ConnectServer) || ActiveObject != null && ActiveObject.ItemType == ItemType.DataAgents || ActiveObject != null && ActiveObject.ItemType == ItemType.TM1ConnectServer || (Globals.StartupMode != null && Globals.StartupMode == "DataAgent"))
			{
				//a data agent server is selected
				if (ActiveObject != null && ActiveObject.GetType() == typeof(TM1ConnectServer) || ActiveObject != null && ActiveObject.ItemType == ItemType.TM1ConnectServer)
				{
					//if the editor is null or it shows another server
					if (dataAgentEditor == null)
					{
						dataAgentEditor = new ucDataAgentEditor(typeof(ucDataAgentEditor), ActiveObject, true);
					}
					else if (dataAgentEditor.sourceItem != null && dataAgentEditor.sourceItem.Name != ActiveObject.Name)
					{
						// A cached editor bound to another server is replaced rather than reused,
						// so the view always matches the selected server.
						dataAgentEditor = new ucDataAgentEditor(typeof(ucDataAgentEditor), ActiveObject, true);
					}
				}

				else if (ActiveObject != null && ActiveObject.ItemType == ItemType.DataAgents || Globals.StartupMode != null && Globals.StartupMode == "DataAgent")
				{
					if (dataAgentEditor == null)
					{
						// An editor built from null has a null sourceItem, so the name check below
						// never replaces it; it is reused until the selection changes to a server.
						dataAgentEditor = new ucDataAgentEditor(null, false);
					}
					else if (dataAgentEditor.sourceItem != null && dataAgentEditor.sourceItem.Name != ActiveObject.Name)
					{
						dataAgentEditor = new ucDataAgentEditor(null, false);
					}
				}
				else
				{
					if (dataAgentEditor == null)
					{
						dataAgentEditor = new ucDataAgentEditor(null, false);
					}
					else if (ActiveObject != null && dataAgentEditor.sourceItem != null && dataAgentEditor.sourceItem.Name != ActiveObject.Name)
					{
						dataAgentEditor = new ucDataAgentEditor(null, false);
					}
				}
				// The editor may already be in the grid from an earlier switch; adding a control
				// twice to the same panel throws.
				if (!MainContentGrid.Children.Contains(dataAgentEditor))
				{
					MainContentGrid.Children.Add(dataAgentEditor);
				}
				SetControlVisibility(dataAgentEditor);

				//Updating visible windows title area
				BasicIISPath.Text = Globals.Host + "/TM1Connect Data Agent/TM1Connect";
				//Update the editor to reflect the view level
				dataAgentEditor.UpdateMode(Globals.ViewMode);
			}

			else //regular application selected
			{
				BasicIISPath.Visibility = Visibility.Visible;
				//we have a saved item
				if (Globals.LastViewedApplication != null)
				{
					ActiveObject = Globals.LastViewedApplication;
					// A new editor is built only when none exists or the current one is not
					// visible; otherwise the existing one is kept as is.
					if (this.serverApplicationEditor == null || (this.serverApplicationEditor != null && !Utilities.IsUserVisible(serverApplicationEditor, MainWindow1)))
					{
						try
						{
							// A failure here is logged and the window still finishes switching to
							// basic view, possibly with no editor shown.
							serverApplicationEditor = new ucServerApplicationEditor(Globals.LastViewedApplication, true, Globals.LastViewedApplication.ItemType);
							MainContentGrid.Children.Add(serverApplicationEditor);
							SetControlVisibility(serverApplicationEditor);
							ActiveObject =  Globals.LastViewedApplication;
						}
						catch (Exception ee)
						{
                            Lgr.LogError("Error in BasicMode: " + ee.Message, ee);
						}
					}
				}
				else
				{
					ItemType type;
					if (Globals.ProductSwitch == "es" ) 
					{
						type = ItemType.ES;
					}
					else
					{
						type = ItemType.TM1Connect;
					}
                    //If we don't have a saved item we want to choose the default site and check if the application exists
                    string siteName = IISMgr.GetDefaultSite().Name;
                    // For example, a site named "Default Web Site" with the "es" product gives
                    // "DEFAULT WEB SITE/ES".
                    this.BasicIISPath.Text = String.Concat(siteName, "/", Globals.ProductSwitch).ToUpper();
					if (IISMgr.GetExistingApplication(siteName, String.Concat("/",Globals.ProductSwitch)) == null)
                    {
                        //If we don't have an application to load display a Create Application / Create Data Agent Server type dialog
                        this.serverApplicationEditor = new ucServerApplicationEditor(null, false, type);
					}
					else
					{
                        //If we find the application in the selected siteName load it up
                        RadTreeViewItem rt = IISTreeView.GetItemByPath(Globals.WebSitesPath + "/" + Globals.ProductSwitch, "/");
						// The tree item can be missing even when IIS has the application, so the
						// create form is shown instead.
						if (rt != null)
						{
							rt.IsSelected = true;
							this.serverApplicationEditor =  new ucServerApplicationEditor(((ApplicationItem)rt.Item), false, type);	
						}
						else 
						{
							this.serverApplicationEditor = new ucServerApplicationEditor(null, false, type);
						}

					}
					// This branch always adds a new editor without checking the grid for an older
					// one.
					MainContentGrid.Children.Add(this.serverApplicationEditor);
					SetControlVisibility(this.serverApplicationEditor);
				}
			}
			SetButtonVisibility(ItemType.None);
			//resize the window
			ToolbarPanel.Visibility = Visibility.Hidden;
			Split.Visibility = Visibility.Hidden;
			TreeTab.Visibility = Visibility.Hidden;
            
			// Min width is set before width so the narrower window is not clamped by an earlier,
			// larger minimum.
			this.MainWindow1.MinWidth = 780;
			this.MainWindow1.Width = 780;
            btnAdvanced.Content = "SHOW ADVANCED SETTINGS";
		}
	}
}
