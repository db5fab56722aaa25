using Velderen.TaskScheduler.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Velderen.Common.Providers;
using System.Reflection;
using System.Xml;
using System.Management;
using System.Security.Cryptography;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Reflection;

namespace Velderen.Common.LogParser {
	public abstract class MonitorPdvTask : IActionHandler {
		#region Action properties

		[ActionProperty]
		public string UrlMonitorPdv { get; set; }
		[ActionProperty]
		public string SQL_Username { get; set; }
		[ActionProperty]
		public string SQL_Password { get; set; }
		[ActionProperty]
		public string SQL_Istanza { get; set; }
		[ActionProperty]
		public string SQL_Database { get; set; }
		[ActionProperty]
		public bool SQL_LeggiParametriDaConfig { get; set; }

		protected string percorsoLocale { get; set; }

		protected bool send { get; set; }

		#endregion Action properties


		public string GetPdvId() {
			string path = Environment.GetCommandLineArgs()[0];
			string configPath = path + ".config";

			XmlDocument xdoc = new XmlDocument();
			xdoc.Load(configPath);

			if (xdoc.SelectSingleNode("/configuration/applicationSettings/Velderen.CasseOnline.TargetCOL.Properties.Settings") != null) {
				XmlNode setting = xdoc.SelectSingleNode("/configuration/applicationSettings/Velderen.CasseOnline.TargetCOL.Properties.Settings/setting[@name='Target_pdvid']/value");
				string pdvId = setting.InnerText;
				return pdvId;
			}
			throw new Exception("Impossibile trovare il setting Target_pdvid nel file agent.exe.config");
		}

		

		public string GetNodeName() {

			string path = Environment.GetCommandLineArgs()[0];
			string configPath = path + ".config";

			XmlDocument xdoc = new XmlDocument();
			xdoc.Load(configPath);

			if (xdoc.SelectSingleNode("/configuration/applicationSettings/Velderen.Communications.Properties.Settings") != null) {
				XmlNode setting = xdoc.SelectSingleNode("/configuration/applicationSettings/Velderen.Communications.Properties.Settings/setting[@name='NodeName']/value");
				string NodeName = setting.InnerText;
				return NodeName;
			}
			throw new Exception("Impossibile trovare il setting NodeName nel file agent.exe.config");
		}

		public static void FillProperties(object obj, ActionContext context) {
			PropertyInfo[] properties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);

			foreach (PropertyInfo info in properties) {
				object[] attributes = info.GetCustomAttributes(typeof(ActionPropertyAttribute), true);
				if (attributes.Length == 1) {
					var nameProp = info.Name;
					if (context.Properties[nameProp] != null) {
						info.SetValue(obj, Convert.ChangeType(context.Properties[nameProp], info.PropertyType), null);
					}
				} else {
					try {

						var nameProp = info.Name;
						if (context.Properties[nameProp] != null) {
							info.SetValue(obj, context.Properties[nameProp], null);
						}
					} catch (Exception ex) {
					}
				}
			}
		}


		public bool TryConnection(String connectionstring, bool testShell = false) {
			using (SqlConnection conn = new SqlConnection(connectionstring)) {
				try {
					conn.Open();
					if (!testShell)
						return true;
					//Test se xp_cmdshell è ON
					String sql = "SELECT value FROM sys.configurations where name = 'xp_cmdshell'";
					SqlCommand command = new SqlCommand(sql, conn);
					object result = command.ExecuteScalar();
					if (result.ToString() == "1")
						return true;

					SqlCommand cmd = new SqlCommand("exec sp_configure 'show advanced options',1", conn);
					cmd.ExecuteNonQuery();
					SqlCommand cmd1 = new SqlCommand("reconfigure", conn);
					cmd1.ExecuteNonQuery();
					SqlCommand cmd2 = new SqlCommand("exec sp_configure 'xp_cmdshell',1", conn);
					cmd2.ExecuteNonQuery();
					SqlCommand cmd3 = new SqlCommand("reconfigure", conn);
					cmd3.ExecuteNonQuery();
					return true;
				} catch (Exception ex) {
					return false;
				}
			}
		}


		public List<String> ReadFileBySql(String filename, String connectionstring) {
			using (SqlConnection conn = new SqlConnection(connectionstring)) {
				try {
					if (filename != null && filename.IndexOfAny(new[] { '"', '&', '|', '<', '>', '^', '%', '\r', '\n' }) >= 0)
						return null;
					conn.Open();
					List<String> result = new List<String>();
					String sql = "execute master.dbo.xp_cmdshell @cmd";
					SqlCommand command = new SqlCommand(sql, conn);
					command.Parameters.AddWithValue("@cmd", "type \"" + filename + "\"");
					SqlDataReader reader = command.ExecuteReader();
					while (reader.Read()) {
						if (!reader.IsDBNull(0))
							result.Add(reader.GetString(0));
					}
					return result;
				} catch (Exception ex) {
					return null;
				}
			}
		}


		public List<SerializableHashtable> GetResultQuery(String sql) {

			return GetResultQuery(sql, SQL_Istanza, SQL_Database, SQL_Username, SQL_Password);

		}


		public List<SerializableHashtable> GetResultQuery(String sql, String SQL_Istanza, String SQL_Database, String SQL_Username, String SQL_Password) {

			string connectionstring = string.Format("server={0};database={1};uid={2};password={3}", SQL_Istanza, SQL_Database, SQL_Username, SQL_Password);

			using (SqlConnection conn = new SqlConnection(connectionstring)) {
				try {
					conn.Open();

					SqlCommand command = new SqlCommand(sql, conn);
					SqlDataReader reader = command.ExecuteReader();
					var result = new List<SerializableHashtable>();
					SerializableHashtable row = new SerializableHashtable();
					for (var i = 0; i < reader.FieldCount; i++) {
						row.Add(i, reader.GetName(i));
					}
					result.Add(row);
					while (reader.Read()) {
						SerializableHashtable riga = new SerializableHashtable();
						for (var i = 0; i < reader.FieldCount; i++) {
							riga.Add(i, reader[i]);
						}
						result.Add(riga);
					}
					return result;
				} catch (Exception ex) {
					throw (ex);
				}
			}
		}
		#region IActionHandler Members
		public virtual void FireAction(ActionContext context) {
			throw new Exception("Not Implemented");
		}

		#endregion


	}
}
