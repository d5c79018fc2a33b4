using AutoMapper;
using DataAccessLayer;
using System;
using System.Threading.Tasks;

namespace TestDataProvider
{
    public class Program
    {
        public static async Task Main()
        {
            var handler = new TimeoutEventHandler();
            // The fill task starts here, not on await; the handler only timed and awaited.
            handler.ExecuteActionWithTimeCalculationAsync(FillDatabaseWithNewRandomSuppliesAsync(1000));

            await handler.InvokeAllActionsAsync();
        }

        private static async Task FillDatabaseWithNewRandomSuppliesAsync(int amount)
        {
            using var dbContext = await DatabaseContext.ConnectToUntestedDatabaseAndGetContextAsync();
            using var materialTypeDAO = SupplyDAO.GetInstance(dbContext);

            var mapper = ProfileMapper.GetMapper();

            // Each record is generated, mapped and inserted one at a time, awaiting each insert,
            // so the DAO sees one insert in flight and a failure stops the remaining records.
            for (int i = 0; i < amount; i++)
                await materialTypeDAO.InsertAsync(mapper.Map<Supply>(SupplyRecordGenerator.GetRandomSupply(14, 18)));
        }
    }
}
