using System;
using System.DirectoryServices;


namespace LorneLix.ADandHardware
{
    public class ActiveDirectory
    {
        string domainDN;
        string err;
        public ActiveDirectory()
        {
            err = "";
            domainDN = "";
            domainDN = getDomainDN();
            
        }

        public string returnProperty(string samAccountName, string propertyName)
        {
            
            DirectoryEntry entry = getDE();
            DirectorySearcher Dsearch = new DirectorySearcher(entry);


            //Create a DirectorySearcher
            Dsearch.Filter = "(&(objectclass=user)(objectcategory=person)(SAMAccountName=" + escapeLdapValue(samAccountName) + "))";
            Dsearch.SearchScope = SearchScope.Subtree;
   
            SearchResult foundUser = Dsearch.FindOne();

            if (foundUser != null)
            {
                try
                {
                    DirectoryEntry userFound = foundUser.GetDirectoryEntry();
                    return Convert.ToString(userFound.Properties[propertyName].Value);
                }
             
                catch (Exception e)
                {
                    err = e.Message;
                    return "";
                }
            }
            return "";
        }

        public bool resetPassword(string userDn, string password)
        {

            try
            {

                DirectoryEntry uEntry = new DirectoryEntry("LDAP://" + userDn);
                object[] password2 = new object[] { password };
                uEntry.Invoke("SetPassword", password2);
                uEntry.Properties["LockOutTime"].Value = 0; //unlock account
                uEntry.CommitChanges();
                uEntry.Close();
                return true;
            }
            catch
            {
                return false;
            }

        }

        public string resetPassword2(string userDn, string password)
        {
            try
            {

                DirectoryEntry uEntry = new DirectoryEntry("LDAP://" + userDn);
                object[] password2 = new object[] { password };
                uEntry.Invoke("SetPassword", password2);
                uEntry.Properties["LockOutTime"].Value = 0; //unlock account
                uEntry.CommitChanges();
                uEntry.Close();
                return "";
            }
            catch (Exception e)
            {
               return e.Message;
            }

        }


        string getDomainDN()
        {
            try
            {
                DirectoryEntry entry = new DirectoryEntry("LDAP://RootDSE");
                entry.AuthenticationType = AuthenticationTypes.Secure;
                return entry.Properties["defaultnamingcontext"][0].ToString();
            }
            catch
            {
                return null;
            }
        }



        DirectoryEntry getDE()
        {
            DirectoryEntry entry = new DirectoryEntry("LDAP://" + domainDN);
            entry.AuthenticationType = AuthenticationTypes.Secure;
            return entry;
        }

        string escapeLdapValue(string value)
        {
            if (value == null)
            {
                return "";
            }
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }
    }
}
