/*
 * A Windows Forms control that opens a map through the Halo2 Map class, lists one tag's
 * dependencies, and rewrites a chosen dependency in place so it points at another tag. OpenMap
 * must run before LoadTag, since the tag lookup and both combos read the shared map field.
 * Selecting a list entry parses it into class and path and fills the combos. Save parses the same
 * entry again, looks up the ident of the tag named in the combos, and writes it into the map
 * stream.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Halo2;
using System.IO;

namespace HEPlugin
{
    public class HEPlugin : UserControl
    {
        private Label label1;
        private ComboBox tagPathCombo;
        private Button saveBtn;
        private ComboBox tagClassCombo;
        private ListBox depListBox;

        /// <summary>
        /// Set by OpenMap and cleared by CloseMap; GetOpened reports it.
        /// </summary>
        private bool opened = false;

        private string pluginName = "Swapper";
        private string pluginAuthor = "ExampleAuthor";
        private string[] pluginTagType = { "****" };

        private string filename;
        private Map map;
        private MapIndexItem tag;
        
        public HEPlugin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Needs an opened map. Each list entry is the dependency text followed by "  -" and its
        /// kind, the format both selection handlers split apart later.
        /// </summary>
        public bool LoadTag(int itemNumber)
        {
            tag = map.Index.items[itemNumber];

            for (int i = 0; i < Map.tags.Length; i++)
            {
                tagClassCombo.Items.Add(Map.tags[i][0]);
            }

            if (tag.dependencies != null)
            {
                for (int i = 0; i < tag.dependencies.Count; i++)
                {
                    depListBox.Items.Add(tag.dependencies[i]+"  -"+tag.depType[i]);
                }
            }

            return true;
        }

        public bool GetOpened()
        {
            return opened;
        }

        public string GetVersion()
        {
            return Application.ProductVersion;
        }

        public void OpenMap(string fn)
        {
            filename = fn;
            map = new Map();
            map.Open(filename, true,true,false,false,false);
            opened = true;
        }

        public void CloseMap()
        {
            map.Close();
            opened = false;
        }

        public string[] TagType()
        {
            return pluginTagType;
        }
        
        public string PluginName()
        {
            return pluginName;
        }
        public string PluginAuthor()
        {
            return pluginAuthor;
        }

        private Panel panel1;
        private System.ComponentModel.IContainer components;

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
            this.panel1 = new System.Windows.Forms.Panel();
            this.tagPathCombo = new System.Windows.Forms.ComboBox();
            this.saveBtn = new System.Windows.Forms.Button();
            this.tagClassCombo = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.depListBox = new System.Windows.Forms.ListBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.tagPathCombo);
            this.panel1.Controls.Add(this.saveBtn);
            this.panel1.Controls.Add(this.tagClassCombo);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 264);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(440, 24);
            this.panel1.TabIndex = 0;
            // 
            // tagPathCombo
            // 
            this.tagPathCombo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tagPathCombo.Location = new System.Drawing.Point(96, 0);
            this.tagPathCombo.MaxDropDownItems = 20;
            this.tagPathCombo.Name = "tagPathCombo";
            this.tagPathCombo.Size = new System.Drawing.Size(288, 21);
            this.tagPathCombo.TabIndex = 2;
            this.tagPathCombo.Text = "Path";
            // 
            // saveBtn
            // 
            this.saveBtn.Dock = System.Windows.Forms.DockStyle.Right;
            this.saveBtn.Location = new System.Drawing.Point(384, 0);
            this.saveBtn.Name = "saveBtn";
            this.saveBtn.Size = new System.Drawing.Size(56, 24);
            this.saveBtn.TabIndex = 3;
            this.saveBtn.Text = "Save";
            this.saveBtn.Click += new System.EventHandler(this.saveBtn_Click);
            // 
            // tagClassCombo
            // 
            this.tagClassCombo.Dock = System.Windows.Forms.DockStyle.Left;
            this.tagClassCombo.Location = new System.Drawing.Point(40, 0);
            this.tagClassCombo.Name = "tagClassCombo";
            this.tagClassCombo.Size = new System.Drawing.Size(56, 21);
            this.tagClassCombo.TabIndex = 0;
            this.tagClassCombo.Text = "Class";
            this.tagClassCombo.SelectedIndexChanged += new System.EventHandler(this.tagClassCombo_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Left;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(40, 24);
            this.label1.TabIndex = 1;
            this.label1.Text = "Value:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // depListBox
            // 
            this.depListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.depListBox.HorizontalScrollbar = true;
            this.depListBox.Location = new System.Drawing.Point(0, 0);
            this.depListBox.Name = "depListBox";
            this.depListBox.ScrollAlwaysVisible = true;
            this.depListBox.Size = new System.Drawing.Size(440, 264);
            this.depListBox.TabIndex = 1;
            this.depListBox.SelectedIndexChanged += new System.EventHandler(this.depListBox_SelectedIndexChanged);
            // 
            // HEPlugin
            // 
            this.Controls.Add(this.depListBox);
            this.Controls.Add(this.panel1);
            this.Name = "HEPlugin";
            this.Size = new System.Drawing.Size(440, 288);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private void depListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            //return if nothing is selected (happens when listbox is updated)
            if (depListBox.SelectedItem == null) return;
            // Entries look like "120:objects\foo.bipd  -Dependency". The text before the first
            // colon is the offset, the path runs up to the last dot, and the four characters after
            // that dot are the class (here bipd).
            string str = (string)depListBox.SelectedItem;
            string index = str.Substring(0, str.IndexOf(":"));
            str = str.Substring(1 + str.IndexOf(":"));
            string path = str.Substring(0, str.LastIndexOf("."));
            string type = str.Substring(1 + str.LastIndexOf("."), 4);
            tagClassCombo.Text = type;
            // The class text is set first so the path list is rebuilt for it. The path is set
            // afterwards because the rebuild selects the first path and would overwrite it.
            tagClassCombo_SelectedIndexChanged(null, null); //update pathcombo
            tagPathCombo.Text = path;
        }

        private void tagClassCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            string type = tagClassCombo.Text;
            tagPathCombo.Items.Clear();

            // Scans the first Header.fileCount index items; if none match, the path combo is left
            // with no selection.
            for (int i = 0; i < map.Header.fileCount; i++)
            {
                if (map.Index.items[i].tagclass.Equals(type))
                {
                    tagPathCombo.Items.Add(map.Index.items[i].filename);
                }
            }

            if (tagPathCombo.Items.Count > 0)
            tagPathCombo.SelectedIndex = 0;
        }

        private void saveBtn_Click(object sender, EventArgs e)
        {
            //return if nothing is selected (happens when listbox is updated)
            if (depListBox.SelectedItem == null) return;
            //get original values
            string str = (string)depListBox.SelectedItem;
            string type = str.Substring(1 + str.LastIndexOf("-"));
            string index = str.Substring(0, str.IndexOf(":"));
            str = str.Substring(1 + str.IndexOf(":"));
            string origPath = str.Substring(0, str.LastIndexOf("."));
            string origType = str.Substring(1 + str.LastIndexOf("."), 4);

            //get new values
            string newPath = tagPathCombo.Text;
            string newType = tagClassCombo.Text;

            // The seek position is counted from the tag's metaoffset minus the map's
            // SecondaryMagic.
            uint baseoffset = tag.metaoffset - map.SecondaryMagic;
            uint index_u32 = uint.Parse(index);
            // For Dependency entries the write starts four bytes earlier, so the class is written
            // just before the ident.
            if (type.Equals("Dependency"))
                index_u32 -= 4; //seek to tag class first
            uint newIdent;

            MapIndexItem item = map.GetTagByNameTag(newPath, newType);
            newIdent = item.Ident;
            // A zero or all-ones ident from the lookup ends the save with nothing written.
            if (newIdent == 0 || newIdent == uint.MaxValue)
                return;
            
            BinaryWriter writer = new BinaryWriter(map.stream);
            writer.BaseStream.Seek(baseoffset + index_u32, SeekOrigin.Begin);
            // With the writer's default encoding each ASCII class char takes one byte, written in
            // reverse order, so bipd lands as dpib ahead of the ident.
            if (type.Equals("Dependency"))
            {
                //write reverse class
                writer.Write(newType.ToCharArray()[3]);
                writer.Write(newType.ToCharArray()[2]);
                writer.Write(newType.ToCharArray()[1]);
                writer.Write(newType.ToCharArray()[0]);
            }
            writer.Write(newIdent);

            //update list
            int selIndex = depListBox.SelectedIndex;
            // Replaces the entry at the same position with the new path and class, so a later Save
            // reads the updated values.
            depListBox.Items.RemoveAt(selIndex);
            depListBox.Items.Insert(selIndex, index + ":" + newPath + "." + newType+"  -"+type);
        }
    }
}
