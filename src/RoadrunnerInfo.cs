/*
 * Describes the plug-in assembly to Grasshopper: its display name, logo, a one-line description,
 * author details and a fixed identifier.
 */
using Grasshopper.Kernel;
using Roadrunner.Properties;
using System;
using System.Drawing;

namespace Roadrunner
{
    public class RoadrunnerInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get {
                return "Roadrunner";
            }
        }

        public override Bitmap Icon
        {
            get {
                // Uses the same logo resource that is registered as the tab's category icon.
                return Resource.Logo_RoadrunnerTab;
            }
        }

        public override string Description
        {
            get {
                return "Used for reading LandXML files and working with infrastructure projects";
            }
        }

        public override Guid Id
        {
            get {
                // Grasshopper tells plug-ins apart by this id, so it must stay the same from one
                // build to the next.
                return new Guid("ecac0e58-144b-46cf-b847-255d9f8e020e");
            }
        }

        public override string AuthorName
        {
            get {
                return "Jane Doe";
            }
        }

        public override string AuthorContact
        {
            get {
                return "jane.doe@mail.example";
            }
        }
    }
}
