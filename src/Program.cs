/*
 * Fills a PostgreSQL database with randomly named supply rows and prints how long the run took.
 * Main starts the fill task and hands it to TimeoutEventHandler, which folds it and an
 * elapsed-time continuation into one combined task that Main then awaits. The fill creates the
 * schema if absent and maps each random record to a Supply before inserting it.
 */
#:package AutoMapper@14.0.0
#:package Npgsql.EntityFrameworkCore.PostgreSQL@10.0.3
#:property PublishAot=false
using AutoMapper;
using DataAccessLayer;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;

namespace TestDataProvider
{
    public class Program
    {
        public static async Task Main()
        {
            var handler = new TimeoutEventHandler();
            // The async fill method runs until its first await before this call receives it, so
            // the task is already running when registered.
            handler.ExecuteActionWithTimeCalculationAsync(FillDatabaseWithNewRandomSuppliesAsync(1000));

            await handler.InvokeAllActionsAsync();
        }

        private static async Task FillDatabaseWithNewRandomSuppliesAsync(int amount)
        {
            using var dbContext = await DatabaseContext.ConnectToUntestedDatabaseAndGetContextAsync();
            using var supplyDAO = SupplyDAO.GetInstance(dbContext);

            var mapper = ProfileMapper.GetMapper();

            // Each insert is awaited and saved separately, so 1000 supplies mean 1000 saves.
            for (int i = 0; i < amount; i++)
                await supplyDAO.InsertAsync(mapper.Map<Supply>(SupplyRecordGenerator.GetRandomSupply(14, 18)));
        }
    }

    public record SupplyRecord(string Name);

    public static class SupplyRecordGenerator
    {
        /// <summary>
        /// Next excludes its upper bound, hence maxLength + 1; with 14 and 18, names are 14 to 18
        /// hex characters.
        /// </summary>
        public static SupplyRecord GetRandomSupply(int minLength, int maxLength) => new(Random.Shared.GetHexString(Random.Shared.Next(minLength, maxLength + 1)));
    }

    public static class ProfileMapper
    {
        public static IMapper GetMapper() => new MapperConfiguration(config => config.CreateMap<SupplyRecord, Supply>()).CreateMapper();
    }

    public class TimeoutEventHandler
    {
        private Task actions = Task.CompletedTask;

        public void ExecuteActionWithTimeCalculationAsync(Task action)
        {
            var start = DateTime.Now;
            // Wrapping the previous actions into WhenAll keeps earlier tasks awaited, and the
            // continuation prints the elapsed time whether the action succeeds or fails.
            actions = Task.WhenAll(actions, action, action.ContinueWith(_ => Console.WriteLine($"Elapsed: {DateTime.Now - start}")));
        }

        public Task InvokeAllActionsAsync() => actions;
    }
}

namespace DataAccessLayer
{
    public record Supply(string Name, int Id = 0);

    public class DatabaseContext(DbContextOptions options) : DbContext(options)
    {
        public DbSet<Supply> Supplies => Set<Supply>();

        public static async Task<DatabaseContext> ConnectToUntestedDatabaseAndGetContextAsync()
        {
            var context = new DatabaseContext(new DbContextOptionsBuilder().UseNpgsql("Host=/run/postgresql;Database=untested").Options);
            await context.Database.EnsureCreatedAsync();
            return context;
        }
    }

    public class SupplyDAO(DatabaseContext context) : IDisposable
    {
        public static SupplyDAO GetInstance(DatabaseContext context) => new(context);

        public Task InsertAsync(Supply supply) => context.Supplies.Add(supply).Context.SaveChangesAsync();

        public void Dispose() { }
    }
}
