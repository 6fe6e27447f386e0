using System.Data;

namespace TR4L.PRINT2
{
    /// <summary>
    /// One project of a project report: heading, reference (Akte) and the records as
    /// <see cref="RENRAFEN.PrintWrapper.WrapSingleProject"/> gives them.
    /// </summary>
    public class PrintData
    {
        public string Heading { get; set; }
        public string Reference { get; set; }
        public DataTable Data { get; set; }
    }
}
