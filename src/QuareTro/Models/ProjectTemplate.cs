using System.Collections.Generic;

namespace QuareTro.Models
{
    /// <summary>
    /// A saved set of parts with named parameters, written and read by TemplateService as XML.
    /// </summary>
    public class ProjectTemplate
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public string Category { get; set; } = "";
        public List<TemplateParameter> Parameters { get; set; } = new List<TemplateParameter>();
        public List<Part> Parts { get; set; } = new List<Part>();
    }

    public class TemplateParameter
    {
        public string Name { get; set; } = "";
        public double DefaultValue { get; set; }
    }
}
