using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RunModify.Tests
{
    public class Item
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public double Price { get; set; }
    }

    [Collection("SqlServer")]
    public class DBAcessTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from the same three
        /// rows. Row 3 is the only one with isdeleted set.
        /// </summary>
        public DBAcessTests(SqlServerFixture server)
        {
            DBAcess.ExecuteonDB("DROP TABLE IF EXISTS Items");
            DBAcess.ExecuteonDB("CREATE TABLE Items (Id INT PRIMARY KEY, Name NVARCHAR(50), Price FLOAT, isdeleted INT, Data IMAGE)");
            DBAcess.ExecuteonDB("INSERT INTO Items (Id, Name, Price, isdeleted) VALUES (1, 'Tea', 2.5, 0), (2, 'Coffee', 3.25, 0), (3, 'Old', 1, 1)");
        }

        [Fact]
        public void OneValue()
        {
            Assert.Equal("Coffee", DBAcess.ExecuteonSaclerDB("SELECT Name FROM Items WHERE Id = 2"));
            // ExecuteonSacler is expected to give the typed double, while the DB variants give the
            // value as text.
            Assert.Equal(3.25, DBAcess.ExecuteonSacler("SELECT Price FROM Items WHERE Id = 2"));
            Assert.Equal("3", DBAcess.ExecuteonSaclerDBForMasterSever("SELECT COUNT(*) FROM Items"));
        }

        [Fact]
        public void Rows()
        {
            DataTable dt = DBAcess.ReturnDatatable("SELECT top 2 Id, Name FROM [dbo].[Items] ORDER BY Id DESC");
            Assert.Equal(new object[] { 3, "Old" }, dt.Rows[0].ItemArray);
            Assert.Equal(2, dt.Rows.Count);
            // Only Old (price 1) is at or below 2.0, so Tea and Coffee remain, in insertion order.
            dt = DBAcess.ReturnDatatable("SELECT Name FROM Items WHERE Price > @Price", new[] { new SqlParameter("@Price", 2.0) });
            Assert.Equal(new[] { "Tea", "Coffee" }, dt.Rows.Cast<DataRow>().Select(r => r[0]));
            var items = DBAcess.Returnlist<Item>("SELECT Id, Name, Price FROM Items WHERE isdeleted = 0");
            Assert.Equal("Coffee", items[1].Name);
            Assert.Equal(2.5, items[0].Price);
            string connectionString = DBAcess.ConnectionString;
            // With one pooled connection and a 2-second timeout, the next call succeeds only if
            // the empty query gave its connection back to the pool.
            DBAcess.ConnectionString += ";Max Pool Size=1;Connect Timeout=2";
            Assert.Empty(DBAcess.Returnlist<Item>("SELECT Id FROM Items WHERE Id = 9"));
            Assert.Equal("3", DBAcess.ExecuteonSaclerDB("SELECT COUNT(*) FROM Items"));
            DBAcess.ConnectionString = connectionString;
        }

        [Fact]
        public void Statements()
        {
            // Only Ids 1 and 2 are not deleted, so 2 rows change.
            Assert.Equal(2, DBAcess.ExecuteonDB("UPDATE Items SET Price = Price + 1 WHERE isdeleted = 0"));
            Assert.Equal(1, DBAcess.ExecuteonDBCRM("DELETE FROM Items WHERE Id = 3"));
            byte[] data = Enumerable.Range(0, 20000).Select(i => (byte)i).ToArray();
            // The 5000-character name (10000 bytes) and the 20000 data bytes each span several
            // packets, so both go through the max-length chunked path.
            Assert.Equal(1, DBAcess.ExecuteonDB("INSERT INTO Items (Id, Name, Data, isdeleted) VALUES (@Id, @Name, @Data, 0)", new[] { new SqlParameter("@Id", 4), new SqlParameter("@Name", new string('x', 5000)), new SqlParameter("@Data", data) }));
            Assert.Equal(data, DBAcess.ReturnDatatable("SELECT Data FROM Items WHERE Id = 4").Rows[0][0]);
            // Id 3 is already gone, so only Ids 1 and 2 match. That leaves Id 4 as the only row
            // not deleted.
            Assert.Equal(2, DBAcess.ExecuteonDBForMasterSever("UPDATE Items SET isdeleted = @Deleted WHERE Id < 3", new[] { new SqlParameter("@Deleted", 1) }));
            Assert.Equal("4", DBAcess.ExecuteonSaclerDB("SELECT Id FROM Items WHERE isdeleted = 0"));
        }

        [Fact]
        public void ComboBoxes()
        {
            ComboBox cbo = new ComboBox();
            DBAcess.Loadcbo(cbo, "Items", "Name");
            // Old is absent, so Loadcbo is expected to leave out rows with isdeleted set.
            Assert.Equal(new object[] { "Tea", "Coffee" }, cbo.Items.Cast<object>());
            DBAcess.Loadcbo(cbo, "Items", "Name", "AND Price > 3");
            Assert.Equal(new object[] { "Coffee" }, cbo.Items.Cast<object>());
            // Without a BindingContext, a combo box that is not on a form does not bind its
            // DataSource, so Items and SelectedValue would stay empty.
            cbo = new ComboBox { BindingContext = new BindingContext() };
            DBAcess.FillComboBox(cbo, "Name", "Id", "SELECT Id, Name FROM Items ORDER BY Id");
            Assert.Equal(3, cbo.Items.Count);
            Assert.Equal("Old", cbo.GetItemText(cbo.Items[2]));
            Assert.Equal(1, cbo.SelectedValue);
        }

        [Fact]
        public void Codes()
        {
            Assert.Equal("2", DBAcess.GetCode("Items", "Name", "Id", "Coffee"));
            // Coffee is not deleted, so the extra condition matches nothing. An empty string, not
            // null, stands for no match.
            Assert.Equal("", DBAcess.GetCode("Items", "Name", "Id", "Coffee", "AND isdeleted = 1"));
            Assert.Equal("", DBAcess.GetCode("Items", "Name", "Id", "Milk"));
        }

        [Fact]
        public void StoredProcedures()
        {
            DBAcess.ExecuteonDB("CREATE PROCEDURE dbo.ItemsAbove @Price FLOAT AS SELECT Name FROM Items WHERE Price > @Price ORDER BY Id");
            DBAcess.ExecuteonDB("CREATE PROCEDURE AddItem @Id INT, @Name NVARCHAR(50) AS INSERT INTO Items (Id, Name, Price, isdeleted) VALUES (@Id, @Name, 0, 0); SELECT COUNT(*) FROM Items");
            DBAcess.ExecuteonDB("CREATE PROCEDURE CountItems AS SELECT COUNT(*) FROM Items");
            DataTable dt = DBAcess.GetSPTabel("ItemsAbove", new[] { new SqlParameter("@Price", 2.0) });
            Assert.Equal(new[] { "Tea", "Coffee" }, dt.Rows.Cast<DataRow>().Select(r => r[0]));
            Assert.True(DBAcess.ExecuteSP("AddItem", new[] { new SqlParameter("@Id", 5), new SqlParameter("@Name", "Milk") }));
            // The table has no identity column, so the 5 is the COUNT(*) the procedure selects.
            // There are 3 rows, plus Id 5, plus Id 6.
            Assert.Equal(5, DBAcess.ExecuteSPWithIdentity("AddItem", new[] { new SqlParameter("@Id", 6), new SqlParameter("@Name", "Juice") }));
            Assert.Equal(5, DBAcess.ExecuteScalarSP("CountItems"));
        }

        [Fact]
        public void FailingQueriesGiveEmptyResults()
        {
            // Queries on a missing table must give empty results rather than throw.
            Assert.Equal("", DBAcess.ExecuteonSaclerDB("SELECT Name FROM Missing"));
            Assert.Equal(0, DBAcess.ReturnDatatable("SELECT Name FROM Missing").Rows.Count);
            Assert.Empty(DBAcess.Returnlist<Item>("SELECT Name FROM Missing"));
        }
    }
}
