using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace AgentFacade
{
    /// <summary>
    /// One skin button: where it sits, its images, and the public method (objectAction) of the type
    /// named by objectName that a click calls, with actionParams when it is not empty.
    /// </summary>
    public class SkinControl
    {
        public string name;
        public string controlClass;
        public int left;
        public int top;
        public int width;
        public int height;
        public string imageNormal;
        public string imageOver;
        public string imageDown;
        public string imagePath;
        public string objectName;
        public string objectAction;
        public string actionParams;
        public string mouseOverText;
        public bool toggle;
    }

    /// <summary>
    /// Reads the skin file, images\skin.xml beside the program, into skinControls.
    /// </summary>
    public class SkinDetails
    {
        public ArrayList skinControls = new ArrayList ();

        public void ProcessSkin ()
        {
            string imagePath = Path.Combine (Application.StartupPath, "images");
            XmlDocument skin = new XmlDocument ();
            skin.Load (Path.Combine (imagePath, "skin.xml"));

            foreach (XmlElement e in skin.SelectNodes ("/skin/control"))
            {
                SkinControl control = new SkinControl ();
                control.name = e.GetAttribute ("name");
                control.controlClass = e.GetAttribute ("class");
                control.left = int.Parse (e.GetAttribute ("left"));
                control.top = int.Parse (e.GetAttribute ("top"));
                control.width = int.Parse (e.GetAttribute ("width"));
                control.height = int.Parse (e.GetAttribute ("height"));
                control.imageNormal = e.GetAttribute ("imageNormal");
                control.imageOver = e.GetAttribute ("imageOver");
                control.imageDown = e.GetAttribute ("imageDown");
                control.imagePath = imagePath;
                control.objectName = e.GetAttribute ("objectName");
                control.objectAction = e.GetAttribute ("objectAction");
                // GetAttribute gives "" for a missing attribute: no parameter.
                control.actionParams = e.GetAttribute ("actionParams");
                control.mouseOverText = e.GetAttribute ("mouseOverText");
                skinControls.Add (control);
            }
        }
    }
}
