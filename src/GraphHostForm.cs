/*
 * Hosts a WPF GraphHost inside a Windows Forms window that the plug-in framework uses as a plug-in
 * form. The constructor builds the designer controls, creates the graph host from the source
 * plug-in's application database and makes it the ElementHost child. AddData passes objects on to
 * the graph host, and closing the form tells it to save. The interface members offer no status bar
 * panels, toolbars or property pages.
 */
namespace Valmebex.GraphPlugin
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Forms.Integration;

    using PrimeWorks.CommonData;
    using PrimeWorks.PlugIn;

    public class GraphHostForm : Form, IPlugInForm
    {
        private IContainer components;
        private ElementHost elementHost;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(GraphHostForm));
            this.elementHost = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            // 
            // elementHost
            // 
            resources.ApplyResources(this.elementHost, "elementHost");
            this.elementHost.Name = "elementHost";
            this.elementHost.Child = null;
            // 
            // GraphHostForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.elementHost);
            this.Name = "GraphHostForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

        }

        private IPlugBI m_SourcePlugin;
        private GraphHost m_Host;

        /// <summary>
        /// InitializeComponent must run first, because it creates elementHost, whose designer-set
        /// null Child is replaced below.
        /// </summary>
        public GraphHostForm(IPlugBI a_SourcePlugin ) 
        {
            InitializeComponent();

            this.FormClosing += new FormClosingEventHandler(GraphHostForm_FormClosing);

            m_SourcePlugin = a_SourcePlugin;

            elementHost.Child = m_Host = new GraphHost(a_SourcePlugin.Host.GetAppInfo().Database);
        }


        private PWObject m_DraggedData;



        /// <summary>
        /// Forwards straight to the graph host, which the constructor always creates, so this works
        /// on any constructed form.
        /// </summary>
        public void AddData(PWObject a_Data) 
        {
            m_Host.AddPWObject(a_Data);
        }
        #region IPlugInForm Members
        public IPlugBI SourcePlugIn
        {
            get 
            {
                return m_SourcePlugin;
            }
        }

        public bool CloseAfterCreate
        {
            get 
            {
                return false;
            }
        }

        public PWStatusBarPanel[] StatusBarPanels
        {
            get 
            {
                return null;
            }
        }

        public PWToolBar[] ToolBars
        {
            get 
            {
                return null;
            }
        }

        public PWTabPage[] PropertyPages
        {
            get 
            {
                return null;
            }
        }

        public void ApplyProperties(object sender, PlugInPropertiesEventArgs e)
        {

        }
        #endregion
        #region control events

        /// <summary>
        /// Saves through the graph host whenever FormClosing is raised; the event arguments are not
        /// inspected.
        /// </summary>
        private void GraphHostForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            m_Host.SaveAll();
        }
        #endregion


    }
}
