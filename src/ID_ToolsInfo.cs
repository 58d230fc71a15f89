using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace ID_Tools
{
    /// <summary>
    /// Assembly description that Grasshopper reads for this library's name, icon and identity.
    /// </summary>
    public class ID_ToolsInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                //Return a short string describing the purpose of this GHA library.
                return "Design Tools";
            }
        }

        public override System.Drawing.Bitmap Icon
        {
            get
            {
                //Return a 24x24 pixel bitmap to represent this GHA library.
                return ID_Tools.Properties.Resources.Tab;
            }
        }

        public override string Description
        {
            get
            {
                //Return a short string describing the purpose of this GHA library.
                return "Design Tools is a set of components created to make the industrial design workflow fast and flexible.";
            }
        }

        public override Guid Id
        {
            get
            {
                // The id must stay fixed across builds so Grasshopper recognizes this library as
                // the same assembly.
                return new Guid("2dcf00b3-4596-41d3-8d92-e24ea0fabaea");
            }
        }

        public override string AuthorName
        {
            get
            {
                //Return a string identifying you or your company.
                return "Lanvivia Zaltafen";
            }
        }

        public override string AuthorContact
        {
            get
            {
                //Return a string representing your preferred contact details.
                return "";
            }
        }

        public override string AssemblyVersion
        {
            // Reported version comes from the compiled assembly metadata.
            get { return GetType().Assembly.GetName().Version.ToString(); }

        }
    }
}
