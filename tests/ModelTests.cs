// Tests of the site's models (013): the process-template model the room request pages are built on.
// Out of the test build (MODEL_TESTS undefined) until Obbevo.Tests references the 013 project.
#if MODEL_TESTS
using System;
using System.Data;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Xunit;

namespace Obbevo.Tests
{
    public class ModelTests
    {
        [Fact]
        public void ProcessTemplateModelReadsTheTemplateRowParametersAndLists()
        {
            var ds = new DataSet();
            DataTable template = ds.Tables.Add("RulesTemplate");
            template.Columns.Add("Id", typeof(int));
            template.Columns.Add("Mode", typeof(long));
            template.Columns.Add("MinUseCutoff", typeof(sbyte));
            template.Columns.Add("StartTime", typeof(DateTime));
            template.Columns.Add("EndTime", typeof(DateTime));
            template.Rows.Add(12, 3L, (sbyte)1, new DateTime(1900, 1, 1, 9, 0, 0), DBNull.Value);
            DataTable parameters = ds.Tables.Add("TemplateParameters");
            parameters.Columns.Add("Parameter");
            parameters.Columns.Add("Value");
            parameters.Rows.Add("VEMS_Flag", "1");
            parameters.Rows.Add("VEMS_Count", "7");
            DataTable floors = ds.Tables.Add("Floors");
            floors.Columns.Add("FloorId", typeof(int));
            floors.Columns.Add("Floor");
            floors.Rows.Add(-1, "(all)");
            floors.Rows.Add(5, "Ground");

            var model = new RoomRequestProcessTemplateModel(ds);

            Assert.Equal(12, model.Id);
            Assert.Equal(3, model.Mode);
            Assert.True(model.MinUseCutOff);
            Assert.Equal(9, model.StartTime.Value.Hour);
            Assert.False(model.EndTime.HasValue);
            Assert.True(model.Parameters.GetBoolParam("VEMS_Flag", false));
            Assert.Equal(7, model.Parameters.GetIntParam("VEMS_Count", 0));
            Assert.Equal(4, model.Parameters.GetIntParam("VEMS_Missing", 4));
            Assert.Equal(5, model.Floors[1].Id);
            Assert.Equal("Ground", model.Floors[1].Description);
            Assert.Empty(model.Facilities);
            Assert.Empty(model.UserOptions);
        }
    }
}
#endif
