/*
 * Acts as a host plug-in that offers a graph context-menu entry and opens a graph window for an
 * object the host sends. When Exec receives the "sentpwobject" command, it asks the host for
 * plug-in form 0 and passes the command's object into that form's AddData. CreateForm maps ID 0 to
 * a new GraphHostForm. Host must be assigned before Exec runs, because Exec calls through it.
 */
using System;
using System.Reflection;
using PrimeWorks.PlugIn;
using PrimeWorks.CommonData;
using System.Windows.Forms;

namespace Valmebex.GraphPlugin
{
    public class GraphPlugIn : IPlugBI
    {
        /// <summary>
        /// Assigned through the Host property; Exec dereferences it without a null check.
        /// </summary>
        private IHostBI m_PluginHost = null;
        private GraphHostForm m_GraphHostForm = null;

        #region IPlugBI Members

        public string PlugID
        {
            get { return @"Graph2"; }
        }

        public string Name
        {
            get { return Resources.strGraph; }
        }

        public string Version
        {
            // Reports the version of this plug-in's own assembly.
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public IHostBI Host
        {
            get { return this.m_PluginHost; }
            set { this.m_PluginHost = value; }
        }

        public void Init()
        {
        }

        public void Term()
        {

        }

        public bool Support(string Action)
        {
            // No action is ever reported as supported.
            return false;
        }

        public bool Exec(PlugCmd Cmd)
        {
            // This is the only command handled; any other command returns false.
            if (Cmd.Cmd == @"sentpwobject")
            {
                // ID 0 matches the only case in CreateForm; ArgIn is passed here as form data and
                // again below to AddData.
                IPlugInForm pluginForm = this.m_PluginHost.CreatePlugInForm(this, 0, Cmd.ArgIn);

                (pluginForm as GraphHostForm).AddData(Cmd.ArgIn as PWObject);

                return true;
            }

            return false;
        }

        public void ApplyProperties(object sender, PlugInPropertiesEventArgs e)
        {
            // Not currently used.
        }

        public IPlugInForm CreateForm(int iPlugInFormID, object objData)
        {
            switch (iPlugInFormID)
            {
                // Any other form ID falls through to null.
                case 0:
                    return new GraphHostForm(this);
            }

            return null;
        }

        public PWTabPage[] PropertyPages
        {
            get { return null; }
        }

        public PWStatusBarPanel[] StatusBarPanels
        {
            get { return null; }
        }

        public PWToolBar[] ToolBars
        {
            get { return null; }
        }

        public PWMenuItem[] MenuItems
        {
            get { return null; }
        }

        public PWContextMenuItem[] ContextMenuItems(string a_strLoggerFamily, PWObject objPWObject)
        {
            // Only folders, devices, device groups, device categories and gateways get the graph
            // item; every other object type gets null, meaning no entry.
            if (objPWObject.DataObjectType == ObjectType.PW_OBJT_FOLDER || objPWObject.DataObjectType == ObjectType.PW_OBJT_PWDEVICE || objPWObject.DataObjectType == ObjectType.PW_OBJT_PWDEVICEGROUP || objPWObject.DataObjectType == ObjectType.PW_OBJT_PWDEVICECATEGORY || objPWObject.DataObjectType == ObjectType.PW_OBJT_GATEWAY)
            {
                PWContextMenuItem menuItem = new PWContextMenuItem(Resources.strGraph, objPWObject.DataObjectType, this);
                return new PWContextMenuItem[1] { menuItem };
            }
            return null;
        }

        #endregion
    }
}
