using Mono_ios_Melsazo.SRC.Abstract;
using SQLite;
using Mono_ios_Melsazo.SRC.Models;
using System.Threading.Tasks;
using System.Collections.Generic;
using SQLiteLib.Enum;

namespace Mono_ios_Melsazo.SRC.Database
{
    public class DemoMelsazoDatabase : DemoDatabase
    {

        public DemoMelsazoDatabase(string dbPath) : base(dbPath)
        {
            CreateTableAsync<Absorber>().Wait();
            CreateTableAsync<User>().Wait();
        }

        /// <summary>
        /// Update the absorber.
        /// </summary>
        /// <returns>The absorber async.</returns>
        /// <param name="absorber">Absorber.</param>
        public Task<int> UpdateAbsorberAsync(Absorber absorber)
        {
            return UpdateAsync(absorber);
        }

        /// <summary>   
        /// Insert User .
        /// </summary>
        /// <returns>The user async.</returns>
        /// <param name="user">User.</param>
        public Task<int> InsertUserAsync(User user)
        {
            return InsertAsync(user);
        }

        /// <summary>
        /// Insert Absorber 
        /// </summary>
        /// <returns>The absorber async.</returns>
        /// <param name="absorber">Absorber.</param>
        public Task<int> InsertAbsorberAsync(Absorber absorber)
        {
            return InsertAsync(absorber);
        }

        /// <summary>
        /// Tables the absorber count.
        /// </summary>
        /// <returns>The absorber count.</returns>
        public Task<int> TableAbsorberCount()
        {
            return Table<Absorber>().CountAsync();
        }

        /// <summary>
        /// Tables the user count.
        /// </summary>
        /// <returns>The user count.</returns>
        public Task<int> TableUserCount()
        {
            return Table<User>().CountAsync();
        }

        /// <summary>
        /// Gets the user async.
        /// </summary>
        /// <returns>The user async.</returns>
        public Task<User> GetUserAsync()
        {
            return Table<User>().ElementAtAsync(0);
        }

        /// <summary>
        /// Gets the user's absorbertype.
        /// </summary>
        /// <returns>The user absorbertype.</returns>
        public AbsorberTypes GetUserAbsorbertype()
        {
            return Table<User>().ElementAtAsync(0).Result.AbsorberType;
        }

        /// <summary>
        /// Gets the absorber async.
        /// </summary>
        /// <returns>The absorber async.</returns>
        public Absorber GetAbsorberAsync(AbsorberTypes mode)
        {
            return Table<Absorber>().Where(t => t.AbsorberType == mode).ToListAsync().Result[0];
        }

        public Task<List<Absorber>> GetAbsorberAsync()
        {
            return Table<Absorber>().ToListAsync();
        }
    }
}
