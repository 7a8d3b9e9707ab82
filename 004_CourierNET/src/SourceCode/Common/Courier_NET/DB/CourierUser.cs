/*
 * Maps a row of the USERS table to an object and answers access questions about that user. These
 * cover the user's role and actions, the database role and schema behind the login, group
 * membership and the user's certificates. getByLogin or read loads the fields, and the other
 * methods query by id, abnId, login or userRoleId. Whether the user is restricted by groups is
 * cached in _isRestictedByGroup and cleared on every load. getUserGroups and isUserInGroup rely on
 * that cached value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Courier.NET.engine;
using System.Data.Common;
using MelveLin.util;
using MelveLin.engine;
using System.Security.Cryptography.X509Certificates;
using System.Linq;

namespace Courier.NET.DB
{
    public class CourierUser : ACourierDBRecord
    {
        /// <summary>
        /// Names of database roles and schemas that the user's login may map to.
        /// </summary>
        public const string DBUSER_SA = "db_owner";
        public  const string DBUSER_COURIER_USER = "CourierUser";
        public const string DBUSER_COURIER_GROUP_USER = "CourierGroupUser";
        public const string DBUSER_COURIER_POWER_USER = "CourierPowerUser";

        public const string DBUSERSCHEMA_DBO = "dbo";
        public const string DBUSERSCHEMA_COURIER_USER = "CourierUserSchema";
        public const string DBUSERSCHEMA_COURIER_GROUP_USER = "CourierGroupUserSchema";

        /// <summary>
        /// Table and column names used to build queries and read rows.
        /// </summary>
        public const string TABLE_NAME = "USERS";
        public const string PK = "USER_ID";
        public const string USER_LOGIN = "USER_LOGIN";
        public const string USER_NAME = "USER_NAME";
        public const string USER_POSITION = "USER_POSITION";
        public const string USER_PHONE = "USER_PHONE";
        public const string USER_EMAIL = "USER_EMAIL";
        public const string USER_DELETED= "USER_DELETED";
        public const string USER_ABN_ID = "USER_ABN_ID";
        public const string USER_ROLE_ID = "USER_ROLE_ID";

        public string login;
        public string name;
        public string position;
        public string phone = "";
        public string email = "";
        public bool isDeleted;
        public int abnId;
        public int userRoleId;

        /// <summary>
        /// When non-null, these statements are returned as is; otherwise a statement is generated
        /// from the column list on each call.
        /// </summary>
        protected static string insertQuery;
        protected static string updateQuery;

        // временное, на время пребывания в режиме клиента АРМ. После выхода из клиента сбрасывается
        private bool? _isRestictedByGroup = null;


        public CourierUser(DbConnection connection):base(connection)
        {
        }

        /// <summary>
        /// Uses the engine's shared connection, unlike the constructor that takes one explicitly.
        /// </summary>
        public CourierUser()
        {
            connection = CourierEngine.Instance.getDBConnection();
        }

        /// <summary>
        /// Reads the CloneUserCertsFromCard setting with a default of "false". Boolean.Parse throws
        /// if the stored value is not "true" or "false".
        /// </summary>
        public bool getBoolCopyCertCheck()
        {
            return Boolean.Parse(CourierEngine.Instance.getSetting("Cryptography", "CloneUserCertsFromCard", "false"));
        }


        /// <summary>
        /// Cached role object, filled by getUserRole.
        /// </summary>
        private CourierUserRole UserRole
        {
            get; set;
        }

        public override string getTableName()
        {
            return CourierUser.TABLE_NAME;
        }

        public override string getPKName()
        {
            return CourierUser.PK;
        }

        public override string getInsertQuery()
        {
            return insertQuery != null ? insertQuery : generateInsertStatement(USER_LOGIN + "," + USER_NAME + "," + USER_POSITION + "," + USER_PHONE + "," + USER_EMAIL + "," + USER_DELETED + ","+USER_ABN_ID + "," + USER_ROLE_ID);
        }

        public override string getUpdateQuery()
        {
            return updateQuery != null ? updateQuery : generateUpdateStatement(USER_LOGIN + "," + USER_NAME + "," + USER_POSITION + "," + USER_PHONE + "," + USER_EMAIL + "," + USER_DELETED + "," + USER_ABN_ID + "," + USER_ROLE_ID);
        }

         
        /// <summary>
        /// Finds the active user for a login in up to three steps, stopping at the first hit.
        /// First, when preferredOrganizationId &gt; 0, it takes the user in that organization, but
        /// only if that organization is neither blocked nor deleted. Next, it takes any non-deleted
        /// user whose organization is active. Last, it takes any non-deleted user at all. For
        /// example, with the login present in organization 5 (blocked) and 7 (active) and preferred
        /// 5, step one is rejected and step two loads the record from 7. It returns false only when
        /// no non-deleted user with this login exists.
        /// </summary>
        public bool getByLogin(String login,int preferredOrganizationId)
        {
             bool success = false;
            _isRestictedByGroup = null;

            String query = "SELECT * FROM " + getTableName() + " WHERE USER_LOGIN=@login AND USER_ABN_ID=@abnId AND USER_DELETED=0";
            if (preferredOrganizationId > 0)
            {
                DbCommand cmd = DBHelper.createCommand(query, connection);
                DBHelper.addWithValue(cmd, "login", login);
                DBHelper.addWithValue(cmd, "abnId", preferredOrganizationId);
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        read(reader);
                        success = true;
                        break;
                    }
                    reader.Close();
                }
            }

            if (success)
            {
                // проверяем блокировку/удаленность организации
                CourierAbonent ca = get<CourierAbonent>("ABN_ID=@param1",abnId);
                // A loaded user whose organization is blocked or deleted is not accepted. The
                // search falls through to the broader queries, which overwrite the fields if they
                // find another row.
                if (ca.isBlocked || ca.isDeleted)
                {
                    RennefenLogger.warn("Абонент " + ca.Name + " неактивен!");
                    success = false;
                }
                else
                {
                    return true;
                }
            }

            query = "SELECT * FROM " + getTableName() + " WHERE USER_LOGIN=@login AND USER_DELETED=0 AND USER_ABN_ID IN (SELECT ABN_ID FROM ABONENTS WHERE ABN_DELETED=0 AND ABN_BLOCKED=0)";
                DbCommand cmd1 = DBHelper.createCommand(query, connection);
                DBHelper.addWithValue(cmd1, "login", login);
                using (DbDataReader reader = cmd1.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        read(reader);
                        success = true;
                    }
                    reader.Close();
                }
                if (success) return true;

                // не нашли активную организацию
                query = "SELECT * FROM " + getTableName() + " WHERE USER_LOGIN=@login AND USER_DELETED=0";
                cmd1 = DBHelper.createCommand(query, connection);
                DBHelper.addWithValue(cmd1, "login", login);
                using (DbDataReader reader = cmd1.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        read(reader);
                        success = true;
                    }
                    reader.Close();
                }
                return success;
        }

        /// <summary>
        /// The direct casts require every listed column to be non-null; a DBNull value makes the
        /// cast throw. The group-restriction cache is reset because it belongs to the previous
        /// login.
        /// </summary>
        public override void read(DbDataReader reader)
        {
            id = (int)reader[PK];
            login = (String)reader[USER_LOGIN];
            name = (String)reader[USER_NAME];
            position = (String)reader[USER_POSITION];
            email = (String)reader[USER_EMAIL];
            phone = (String)reader[USER_PHONE];
            isDeleted = (Boolean)reader[USER_DELETED];
            abnId = (int)reader[USER_ABN_ID];
            userRoleId = (int)reader[USER_ROLE_ID];
            _isRestictedByGroup = null;

        }

        protected override void fillInsertParameters(DbCommand cmd)
        {
            DBHelper.addWithValue(cmd, CourierUser.USER_LOGIN, login);
            DBHelper.addWithValue(cmd, CourierUser.USER_NAME, name);
            DBHelper.addWithValue(cmd, CourierUser.USER_POSITION, position);
            DBHelper.addWithValue(cmd, CourierUser.USER_PHONE, phone);
            DBHelper.addWithValue(cmd, CourierUser.USER_EMAIL, email);
            DBHelper.addWithValue(cmd, CourierUser.USER_DELETED, isDeleted);
            DBHelper.addWithValue(cmd, CourierUser.USER_ABN_ID, abnId);
            DBHelper.addWithValue(cmd, CourierUser.USER_ROLE_ID, userRoleId);
        }

        /// <summary>
        /// The parameterless form always reloads the role from the database.
        /// </summary>
        public CourierUserRole getUserRole()
        {
	        return getUserRole(true);
        }

        /// <summary>
        /// With forceRefresh false, the role loaded earlier is reused even if userRoleId has
        /// changed since.
        /// </summary>
        public CourierUserRole getUserRole(bool forceRefresh)
        {
            if (UserRole != null && !forceRefresh)
                return UserRole;
            UserRole = new CourierUserRole(connection);
            UserRole.getById(userRoleId);
            return UserRole;
        }

        /// <summary>
        /// Resolves the database user name mapped to this user's login, then that database user's
        /// role.
        /// </summary>
        public String getUserDBRole()
        {
            return DBEngine.getDBAdapter().getDBUserRole(DBEngine.getDBAdapter().getDBUserNameForLogin(login));
        }

        /// <summary>
        /// Same lookup for the database user of the current connection, not for a particular login.
        /// </summary>
        public static String getCurrentUserDBRole()
        {
            return DBEngine.getDBAdapter().getDBUserRole(DBEngine.getDBAdapter().getDBUserName());
        }


        public String getUserDBSchema()
        {
            return DBEngine.getDBAdapter().getDBUserSchema(DBEngine.getDBAdapter().getDBUserNameForLogin(login));
        }


        public String getCurrentUserDBSchema()
        {
            return DBEngine.getDBAdapter().getDBUserSchema(DBEngine.getDBAdapter().getDBUserName());
        }

        /// <summary>
        /// Uses the cached role, loading it only on first use. The action key is matched exactly
        /// against the upper-cased names the role stores.
        /// </summary>
        public bool isAdmin()
        {
	        return getUserRole(false).grantedActionsMap.ContainsKey("ADMIN");
        }



         /// <summary>
         /// A user counts as restricted when their database role name contains "Group". For
         /// example, CourierGroupUser is restricted, while CourierUser and db_owner are not. For
         /// the engine's current user the role of the current connection is used; for anyone else
         /// it is the role mapped from their login. The answer is cached until refreshFromDB is
         /// passed or the user is reloaded.
         /// </summary>
         public bool isRestictedByGroup(bool refreshFromDB=false)
        {
            if (refreshFromDB || _isRestictedByGroup==null)
            {
                if (login == CourierEngine.Instance.User.login)
                {
                    _isRestictedByGroup = getCurrentUserDBRole().Contains("Group");
                }
                else
                {
                    _isRestictedByGroup = getUserDBRole().Contains("Group");
                }
            }
            return (bool)_isRestictedByGroup;
        }

         public CourierAbonent getAbonent()
         {
             CourierAbonent ag = new CourierAbonent(connection);
             ag.getById(abnId);
             return ag;
         }

         /**
          * Возвращает сертификат юзера для шифрования. Учитываются только действующие сертификаты;
          * если подходящего сертификата с закрытым ключом нет, возвращается null
          * 
          * @return объект с сертификатом и дополнительными данными - из базы.
          */
         public CourierCert getCryptCert()
         {
             // Candidates are this user's encryption certificates that have not expired and are
             // not revoked.
             List<CourierCert> userCerts = getAll<CourierCert>("CERT_USER_ID=@param1 AND CERT_CRYPT_FLAG=1 AND CERT_END_DATE>getDate() and CERT_REVOKE_DATE IS NULL", "",id);
             if (userCerts.Count == 0) 
                 return null;
             // A single candidate is returned without checking the local store for a private key.
             // Only when there are several does the store decide.
             if (userCerts.Count == 1)
                 return userCerts[0];
             String[] thumbPrints = userCerts.Select(p => p.Thumbprint).ToArray();
             // выбор в личном хранилище
             X509Certificate2Collection certsFound = CryptUtils.findCertsByThumbInMY(thumbPrints,false);
             X509Certificate2Collection certsWithKey=new X509Certificate2Collection();
             // Only certificates present in the personal store with a private key are usable.
             foreach (X509Certificate2 c in certsFound)
             {
                if (!c.HasPrivateKey)
                    continue;
                 certsWithKey.Add(c);
             }
             if (certsWithKey.Count == 0)
                 return null;

             if (certsWithKey.Count == 1)
             {
                 X509Certificate2 cert = certsWithKey[0];
                 // Maps the store certificate back to its database record by thumbprint, ignoring
                 // case.
                 return userCerts.Where(p =>p.Thumbprint.Equals( cert.Thumbprint,StringComparison.OrdinalIgnoreCase)).First();
             }
                 
             // With several usable certificates the user is asked to choose. The choice is
             // remembered in CryptUtils.LastChosenCertForDecrypt, and an empty choice gives null.
             certsFound = CryptUtils.chooseCertForDecryption(certsWithKey,"");
             if (certsFound.Count == 0)
                 return null;
             X509Certificate2 cert2 = certsFound[0];
             CryptUtils.LastChosenCertForDecrypt = cert2.Thumbprint;
             return userCerts.Where(p => p.Thumbprint.Equals( cert2.Thumbprint, StringComparison.OrdinalIgnoreCase)).First();
         }

         /**
          * Список зашифровочных сертификатов пользователя
          */
         public List<CourierCert> getCertificatesForCrypting()
         {
             // Same filter as the first query in getCryptCert, without narrowing to one
             // certificate.
             return getAll<CourierCert>("CERT_USER_ID=@param1 AND CERT_CRYPT_FLAG=1 AND CERT_END_DATE>getDate() and CERT_REVOKE_DATE IS NULL", "", id);
         }


         /**
          * Список сертификатов пользователя с нужными полномочиями
          */
         public List<CourierCert> getCertificatesForSigning(int requredSignRights,bool validateCerts)
         {
             // Candidates are certificates with any signing rights that are inside their validity
             // period and not revoked.
             List<CourierCert> fullCertsList = getAll<CourierCert>("CERT_USER_ID=@param1 AND CERT_SIGN_RIGHTS > 0 AND getdate() between CERT_START_DATE and CERT_END_DATE and CERT_REVOKE_DATE IS NULL", "", id);
            
             List<CourierCert> certsAfterCheck=new List<CourierCert>();
             foreach (CourierCert cert1 in fullCertsList)
             {

                 try
                 {

                     // A requredSignRights of 0 accepts any certificate. Otherwise one shared bit
                     // is enough. For example, required 3 keeps a certificate with rights 2 and
                     // skips one with rights 4.
                     if (requredSignRights != 0 && (requredSignRights & cert1.SignRights) == 0)
                     {
                         continue;
                     }
                     // A certificate whose check throws is logged and left out; the loop
                     // continues.
                     if (validateCerts)
                         CourierEngine.Instance.checkCertificate(cert1, false);

                     certsAfterCheck.Add(cert1);
                 }
                 catch (Exception ex)
                 {
                     RennefenLogger.warn("Сертификат контрагента " + cert1.OwnerFIO + " " + cert1.Thumbprint + " нельзя использовать для шифрования, т.к. он не прошел проверку: " + ex.Message);
                 }
             }
            return certsAfterCheck;
         }



        /**
         * Обновление сертификатов пользователя в базе данных 
         */
         public void setUserCerts(List<CourierCert> certs)
         {
             // Replaces the user's certificate rows completely, so certificates absent from the
             // list are removed.
             DBHelper.execute("DELETE FROM CERTIFICATES WHERE CERT_USER_ID=@param1", Id);
             CourierAbonent abn = get<CourierAbonent>("ABN_ID=@param1", abnId);
             int abnAllowedFlags = abn.getAllowedCertFlags();

             foreach (CourierCert c in certs)
             {
                 int oldSignRights = c.SignRights;
                 // подрезка полномочий по типу организации
                 c.SignRights &= abnAllowedFlags;
                 // автоматическое полномочие на принятие и отправку сообщений для данного типа организаций
                 if (abn.type == "Респондент" && (oldSignRights & 1) == 1)
                 {
                     // Bit 128 is added here without masking by the allowed flags.
                     c.SignRights |= 128;
                 }
                     // автоматическое полномочие на "Подписание и отправку извещений о вводе" для данного типа органицаций
                 else if ((c.SignRights & 128) > 0)
                 {
                     // For example, allowed 129 and trimmed rights 128 give 129. If bit 1 is not
                     // allowed, the rights stay 128.
                     c.SignRights |= 1 & abnAllowedFlags;
                 }

                 int oldUserId = c.UserId;
                 c.UserId = Id;
                 c.insert();
                 // Restores the caller's objects so that only the stored rows carry the adjusted
                 // rights and this user's id.
                 c.SignRights = oldSignRights;
                 c.UserId = oldUserId;
             }

             // The server check runs only for local organizations of the three listed types, and
             // only while the SendCertToSupport setting (default true) is on.
             if (abn.isLocal() && (abn.type == "Страхователь" || abn.type == "Респондент" || abn.type == "НП") && CourierEngine.Instance.getBoolSetting("MailServer", "SendCertToSupport", true))
                 abn.checkAbonentCertsOnServer();
         }


        /**
	     * СПИСОК ГРУПП ДОСТУПНЫХ данному пользователю
	     * @return
	     */
        public List<CourierUserGroup>  getUserGroups()
        {
         

            // Users not restricted by groups get every group defined for their organization's
            // type. Restricted users get only the groups they belong to. Both lists are ordered by
            // name.
            if (!isRestictedByGroup(false))
            {
                return getAll<CourierUserGroup>("GRP_ID IN (SELECT GRP_ID FROM GROUPS WHERE GRP_ABN_TYPE=@param1)", "GRP_NAME", getAbonent().type);
            }
            else
                return getAll<CourierUserGroup>("GRP_ID IN (SELECT UG_GROUP_ID FROM USERS_GROUPS WHERE UG_USER_ID=@param1)", "GRP_NAME", Id);
        }


        /**
         * Проверяет, есть ли пользователь в данной группе
         * @param group            группа
         * @return            true, если пользователь входит в группу или не ограничен группами
         */
        public bool isUserInGroup(CourierUserGroup group)
        {
            // An unrestricted user counts as a member of every group, even a null one.
            if (!isRestictedByGroup(false))
                return true;

            if (group == null)
                return false;
            return DBHelper.executeScalar<int>("SELECT COUNT(UG_ID) FROM USERS_GROUPS WHERE UG_USER_ID=@param1 AND UG_GROUP_ID=@param2", Id, group.Id) > 0;
      
        }
    }

}
