/*
 * Holds the login settings for a server: user and admin credentials, login type, server name,
 * install directory, SSL certificate and CAM values. It has the same two serialization paths as
 * Configuration: public properties for XmlSerializer, and a key-based ISerializable pair. Equals
 * and GetHashCode cover the same ten non-CAM properties, and == compares only the hash codes.
 */
using ESManager;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace DrameVel
{
	[Serializable]
	[XmlRoot("Connection")]
	public class Connection : ISerializable
	{
		public string Admin { get; set; }

		public string UserName { get; set; }

		public string Password { get; set; }

		public string AdminUserName { get; set; }

		public string AdminPassword { get; set; }

		public LoginType Type { get; set; }

		public string Server { get; set; }

		public string TM1InstallDirectory { get; set; }

		public string SSLCertFile { get; set; }

		public string SSLCertID { get; set; }

		/// <summary>
		/// CAM Namespace
		/// </summary>
		public string CamNamespace { get; set; }

		/// <summary>
		/// CAM Dispatcher Uri
		/// </summary>
		public string CamDispatchUri { get; set; }

		/// <summary>
		/// CAM username
		/// </summary>
		public string CamUsername { get; set; }

		/// <summary>
		/// CAM Password
		/// </summary>
		public string CamPassword { get; set; }


		/// <summary>
		/// The constructor picks TM1 as the default; the numeric value of the chosen member also
		/// feeds GetHashCode through the (int) cast.
		/// </summary>
		public enum LoginType
		{
			Integrated,
			TM1,
			Single,
			CamNamespace,
			CamPassport
		}

		/// <summary>
		/// The non-CAM strings start as empty so GetHashCode can call into each of them; the four
		/// CAM properties stay null, which no comparison reads.
		/// </summary>
		public Connection()
		{
			this.Admin = "";
			this.UserName = "";
			this.Password = "";
			this.AdminUserName = "";
			this.AdminPassword = "";
			this.Type = LoginType.TM1;
			this.Server = "";
			this.SSLCertFile = "";
			this.SSLCertID = "";
			this.TM1InstallDirectory = "";
		}

		/// <summary>
		/// Reads the ten keys that GetObjectData writes, with the login type under LoginType rather
		/// than Type. The CAM properties are not stored in this form and come back null.
		/// </summary>
		protected Connection(SerializationInfo info, StreamingContext ctxt)
		{
			this.Admin = (String)info.GetValue("Admin", typeof(String));
			this.UserName = (String)info.GetValue("UserName", typeof(String));
			this.Password = (String)info.GetValue("Password", typeof(String));
			this.AdminUserName = (String)info.GetValue("AdminUserName", typeof(String));
			this.AdminPassword = (String)info.GetValue("AdminPassword", typeof(String));
			this.Type = (LoginType)info.GetValue("LoginType", typeof(LoginType));
			this.Server = (String)info.GetValue("Server", typeof(String));
			this.TM1InstallDirectory = (String)info.GetValue("TM1InstallDirectory", typeof(String));
			this.SSLCertFile = (String)info.GetValue("SSLCertFile", typeof(String));
			this.SSLCertID = (String)info.GetValue("SSLCertID", typeof(String));
		}

		/// <summary>
		/// == compares only this value, and Equals compares the same properties. A property left
		/// out here is ignored by every comparison, as the CAM properties are now.
		/// </summary>
		public override int GetHashCode()
		{
			return 0 ^ Admin.GetHashCode() ^ UserName.GetHashCode() ^
				Password.GetHashCode() ^ AdminUserName.GetHashCode() ^
				AdminPassword.GetHashCode() ^
				(int)Type ^ Server.GetHashCode() ^
				TM1InstallDirectory.GetHashCode() ^
				SSLCertFile.GetHashCode() ^
				SSLCertID.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// The static string.Equals is used, so two null strings count as equal and a null on
			// one side gives false rather than an exception.
			Connection other = obj as Connection;
			return ((object)other != null &&
				string.Equals(Admin, other.Admin) &&
				string.Equals(UserName, other.UserName) &&
				string.Equals(Password, other.Password) &&
				string.Equals(AdminUserName, other.AdminUserName) &&
				string.Equals(AdminPassword, other.AdminPassword) &&
				Type == other.Type &&
				string.Equals(Server, other.Server) &&
				string.Equals(TM1InstallDirectory, other.TM1InstallDirectory) &&
				string.Equals(SSLCertFile, other.SSLCertFile) &&
				string.Equals(SSLCertID, other.SSLCertID));
		}

		public static bool operator ==(Connection a, Connection b)
		{
			// If both are null, or both are same instance, return true.
			if (Object.ReferenceEquals(a, b))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			// Two distinct non-null instances are equal here exactly when their XOR-combined
			// hashes match; Equals is not consulted.
			return (a.GetHashCode() == b.GetHashCode());
		}

		public static bool operator !=(Connection a, Connection b)
		{
			return !(a == b);
		}

		/// <summary>
		/// Keys must match the serialization constructor; the CAM properties are left out.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			info.AddValue("Admin", Admin);
			info.AddValue("UserName", UserName);
			info.AddValue("Password", Password);
			info.AddValue("AdminUserName", AdminUserName);
			info.AddValue("AdminPassword", AdminPassword);
			info.AddValue("LoginType", Type);
			info.AddValue("Server", Server);
			info.AddValue("TM1InstallDirectory", TM1InstallDirectory);
			info.AddValue("SSLCertFile", SSLCertFile);
			info.AddValue("SSLCertID", SSLCertID);
		}

	}
}
