/*
 * Opens a demo database and makes sure it holds user and absorber rows, seeding fixed defaults
 * when a table is empty and otherwise loading the stored absorbers into three preset fields by
 * type. Callers read the presets through the properties, save edits through UpdateMelsazoDemo and
 * read the user's absorber type. Every database call blocks on its task, so construction and
 * updates run synchronously.
 */
using System;
using System.Collections.Generic;
using Mono_ios_Melsazo.SRC.Database;
using Mono_ios_Melsazo.SRC.Models;
using SQLiteLib.Enum;

namespace SQLiteLib
{
    public class MelsazoDemo
    {
        //資料庫連線
        DemoMelsazoDatabase db;
        /// <summary>
        /// Assigned only when the user table was empty and a default user is seeded; otherwise it
        /// stays null.
        /// </summary>
        User user;
        Absorber comfortable;
        Absorber normal;
        Absorber sport;

        /// <summary>
        /// Null if the stored rows hold no Comfortable absorber.
        /// </summary>
        public Absorber Comfortable
        {
            get
            {
                return this.comfortable;
            }
        }

        public Absorber Normal
        {
            get
            {
                return this.normal;
            }
        }

        public Absorber Sport
        {
            get
            {
                return this.sport;
            }
        }

        /// <summary>
        /// Construction blocks until Init has finished querying and possibly seeding the database.
        /// </summary>
        public MelsazoDemo(string dbPath)
        {
            db = new DemoMelsazoDatabase(dbPath);
            Init();
        }

        /// <summary>
        /// Update the absorber.
        /// </summary>
        /// <param name="absorber">Absorber.</param>
        public void UpdateMelsazoDemo(Absorber absorber)
        {
            // Wait blocks the caller until the update finishes, and any failure surfaces as an
            // AggregateException.
            db.UpdateAbsorberAsync(absorber).Wait();
        }

        public SQLiteLib.Enum.AbsorberTypes GetUserAbsorbertype()
        {
            return db.GetUserAbsorbertype();
        }

        /// <summary>
        /// 判讀是否有absorber, 沒有的話進行初始化
        /// </summary>
        void Init()
        {
            // An empty user table gets one user with ID 1 and the Standard type.
            if (db.TableUserCount().Result == 0)
            {
                user = new User
                {
                    ID = 1,
                    AbsorberType = AbsorberTypes.Standard,
                };
                db.InsertUserAsync(user).Wait();
            }
            // Defaults are seeded only when the absorber table is completely empty, so a partly
            // filled table is loaded as is.
            if (db.TableAbsorberCount().Result == 0)
            {
                // The presets set all four values alike: 30 for Comfortable, 55 for Standard and
                // 95 for Sport.
                comfortable = new Absorber
                {
                    ID = 1,
                    AbsorberType = AbsorberTypes.Comfortable,
                    FrontExtend = 30,
                    FrontCompress = 30,
                    RearExtend = 30,
                    RearCompress = 30,
                };
                normal = new Absorber
                {
                    ID = 2,
                    AbsorberType = AbsorberTypes.Standard,
                    FrontExtend = 55,
                    FrontCompress = 55,
                    RearExtend = 55,
                    RearCompress = 55,
                };
                sport = new Absorber
                {
                    ID = 3,
                    AbsorberType = AbsorberTypes.Sport,
                    FrontExtend = 95,
                    FrontCompress = 95,
                    RearExtend = 95,
                    RearCompress = 95,
                };
                db.InsertAbsorberAsync(comfortable).Wait();
                db.InsertAbsorberAsync(normal).Wait();
                db.InsertAbsorberAsync(sport).Wait();
            }
            else
            {
                List<Absorber> absorbers = db.GetAbsorberAsync().Result;
                // If several rows share a type, the last one wins, and a type with no row leaves
                // its field null.
                for (int i = 0; i < absorbers.Count ; i ++)
                {
                    if (absorbers[i].AbsorberType == AbsorberTypes.Comfortable)
                    {
                        this.comfortable = absorbers[i];
                    }
                    if (absorbers[i].AbsorberType == AbsorberTypes.Standard)
                    {
                        this.normal = absorbers[i];
                    }
                    if (absorbers[i].AbsorberType == AbsorberTypes.Sport)
                    {
                        this.sport = absorbers[i];
                    }
                }
            }
        }

    }
}
