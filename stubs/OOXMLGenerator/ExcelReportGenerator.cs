// Stand-in for the OOXMLGenerator report library, written from its one caller: an xlsx summary of a
// part (its properties, picture, first-level BOM) followed by one block per section.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml;
using Aras.IOM;
using ClosedXML.Excel;
using OOXMLGenerator.DataStructure;

namespace OOXMLGenerator.DataStructure
{
    /// <summary>A titled block of rows under a header row</summary>
    public class SectionContent
    {
        public string Title { get; protected set; }

        public string[] Headers { get; protected set; }

        public List<object[]> Rows { get; } = new List<object[]>();
    }

    public class CRSectionContent : SectionContent
    {
        public CRSectionContent()
        {
            Title = "Change Requests";
            Headers = new[] { "Created", "Owner", "Description", "Workflow" };
        }

        public void AddCRItem(DateTime? created, string owner, string description, string workflowName)
        {
            Rows.Add(new object[] { created, owner, description, workflowName });
        }
    }
}

namespace OOXMLGenerator.Report
{
    public static class ExcelReportGenerator
    {
        /// <summary>
        /// Builds the summary report of a part: its properties, its image when there is one, its
        /// first-level BOM rows when includeBom is set, then each section
        /// </summary>
        public static void Generate(Innovator innovator, string id, Image image, ref string outputName, out Stream stream, List<SectionContent> sections, bool includeBom)
        {
            Item request = innovator.newItem("Part", "get");
            request.setID(id);
            if (includeBom)
            {
                Item bomLines = innovator.newItem("Part BOM", "get");
                bomLines.setRelatedItem(innovator.newItem("Part", "get"));
                request.addRelationship(bomLines);
            }
            Item part = request.apply();
            if (part.isError())
            {
                throw new InvalidOperationException(part.dom.InnerText);
            }

            using (XLWorkbook workbook = new XLWorkbook())
            {
                IXLWorksheet sheet = workbook.Worksheets.Add("Summary");
                int row = 1;
                foreach (XmlElement property in part.node.ChildNodes.OfType<XmlElement>().Where(p => p.Name != "Relationships"))
                {
                    sheet.Cell(row, 1).Value = property.Name;
                    sheet.Cell(row++, 2).Value = property.HasAttribute("keyed_name") ? property.GetAttribute("keyed_name") : property.InnerText;
                }

                if (image != null)
                {
                    MemoryStream picture = new MemoryStream();
                    image.Save(picture, ImageFormat.Png);
                    sheet.AddPicture(picture).MoveTo(sheet.Cell(1, 4));
                }

                List<SectionContent> blocks = new List<SectionContent>();
                if (includeBom)
                {
                    SectionContent bom = new BomSectionContent();
                    foreach (XmlElement line in part.node.SelectNodes("Relationships/Item[@type='Part BOM']"))
                    {
                        XmlElement child = line["related_id"]["Item"];
                        bom.Rows.Add(new object[] { child["item_number"]?.InnerText, child["name"]?.InnerText, line["quantity"]?.InnerText });
                    }
                    blocks.Add(bom);
                }
                blocks.AddRange(sections);

                foreach (SectionContent section in blocks)
                {
                    row++;
                    sheet.Cell(row++, 1).Value = section.Title;
                    for (int i = 0; i < section.Headers.Length; i++)
                    {
                        sheet.Cell(row, i + 1).Value = section.Headers[i];
                    }
                    foreach (object[] values in section.Rows)
                    {
                        row++;
                        for (int i = 0; i < values.Length; i++)
                        {
                            sheet.Cell(row, i + 1).Value = XLCellValue.FromObject(values[i]);
                        }
                    }
                    row++;
                }

                outputName = "Summary Report of Part_" + part.node["item_number"].InnerText + ".xlsx";
                stream = new MemoryStream();
                workbook.SaveAs(stream);
            }
        }

        private class BomSectionContent : SectionContent
        {
            internal BomSectionContent()
            {
                Title = "Bill of Materials";
                Headers = new[] { "Item Number", "Name", "Quantity" };
            }
        }
    }
}
