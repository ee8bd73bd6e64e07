/*
 * Keeps project templates as XML files in a Templates folder under the application's base
 * directory and mirrors them in an in-memory list. On first construction the folder is created and
 * a default base cabinet template is written. Every XML file in the folder is then read into the
 * list, and each save writes a new file and appends to the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using QuareTro.Models;

namespace QuareTro.Services
{
    public class TemplateService
    {
        private static string TemplateFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates");
        private List<ProjectTemplate> _templates = new List<ProjectTemplate>();

        /// <summary>
        /// The default is seeded only when the folder is missing, so deleting its file later does
        /// not bring it back while the folder exists. LoadTemplates runs afterwards and clears the
        /// list, so the seeded template appears once even though SaveTemplate already added it.
        /// </summary>
        public TemplateService()
        {
            if (!Directory.Exists(TemplateFolder))
            {
                Directory.CreateDirectory(TemplateFolder);
                InitializeDefaultTemplates();
            }
            LoadTemplates();
        }

        /// <summary>
        /// Returns the live list, so callers see templates saved or reloaded later.
        /// </summary>
        public IEnumerable<ProjectTemplate> GetTemplates() => _templates;

        public void SaveTemplate(ProjectTemplate template)
        {
            // The file name is the template name plus today's date as yyyyMMdd. Saving the same
            // name twice on one day overwrites the file, while the list gains a second entry.
            var fileName = $"{template.Name}_{DateTime.Now:yyyyMMdd}.xml";
            var path = Path.Combine(TemplateFolder, fileName);
            
            XmlSerializer ser = new XmlSerializer(typeof(ProjectTemplate));
            using (StreamWriter writer = new StreamWriter(path))
            {
                ser.Serialize(writer, template);
            }
            _templates.Add(template);
        }

        public void LoadTemplates()
        {
            _templates.Clear();
            // If the folder is removed after construction, the result is an empty list rather than
            // an error.
            if (!Directory.Exists(TemplateFolder)) return;

            XmlSerializer ser = new XmlSerializer(typeof(ProjectTemplate));
            // A file that fails to read or parse is logged and skipped, so the rest still load.
            foreach (var file in Directory.GetFiles(TemplateFolder, "*.xml"))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(file))
                    {
                        var t = (ProjectTemplate)ser.Deserialize(reader)!;
                        if (t != null) _templates.Add(t);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error loading template {file}: {ex.Message}");
                }
            }
        }

        private void InitializeDefaultTemplates()
        {
            var baseCabinet = new ProjectTemplate
            {
                Name = "Base Cabinet (Standard)",
                Description = "Standard kitchen base cabinet 24\" deep",
                Category = "Kitchen",
                Parameters = new List<TemplateParameter>
                {
                    new TemplateParameter { Name = "Width", DefaultValue = 24.0 },
                    new TemplateParameter { Name = "Height", DefaultValue = 34.5 },
                    new TemplateParameter { Name = "Depth", DefaultValue = 24.0 },
                    new TemplateParameter { Name = "ToeKickHeight", DefaultValue = 4.0 },
                    new TemplateParameter { Name = "ToeKickDepth", DefaultValue = 3.0 }
                }
            };

            baseCabinet.Parts.Add(new Part { Id = "Side L", Width = 24.0, Height = 34.5, MaterialType = "Sheet", MaterialSpecies = "Baltic Birch", MaterialSize = "3/4\" PLY" });
            baseCabinet.Parts.Add(new Part { Id = "Side R", Width = 24.0, Height = 34.5, MaterialType = "Sheet", MaterialSpecies = "Baltic Birch", MaterialSize = "3/4\" PLY" });
            baseCabinet.Parts.Add(new Part { Id = "Bottom", Width = 22.5, Height = 24.0, MaterialType = "Sheet", MaterialSpecies = "Baltic Birch", MaterialSize = "3/4\" PLY" });
            baseCabinet.Parts.Add(new Part { Id = "Back", Width = 22.5, Height = 30.5, MaterialType = "Sheet", MaterialSpecies = "Baltic Birch", MaterialSize = "1/4\" PLY" });

            SaveTemplate(baseCabinet);
        }

        /// <summary>
        /// Builds a new list holding each template part's Clone() result, in template order.
        /// </summary>
        public List<Part> ApplyTemplate(ProjectTemplate template, Dictionary<string, double> parameterValues)
        {
            var result = new List<Part>();
            foreach (var p in template.Parts)
            {
                result.Add(p.Clone());
            }
            return result;
        }
    }
}
