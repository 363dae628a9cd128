// Stand-in for the automation interface of the data-modeling host program (namespace ERStudio), which
// is not rebuilt here: only the members that tablelist calls. CreateObject("ERStudio.Application") finds
// it beside the program. A diagram is a plain-text file, one item a line, fields split at commas and
// trimmed, blank lines skipped:
//   Model,Logical                        starts a logical model
//   Model,Physical                       starts a physical model
//   Entity,<entity name>,<table name>    an entity of the model above it
namespace ERStudio
{
	using System.Collections;
	using System.IO;
	using System.Runtime.InteropServices;
	
	[ProgId("ERStudio.Application")]
	public class Application
	{
		
		public Diagram OpenFile(string path)
		{
			Diagram diagram = new Diagram();
			foreach (string line in File.ReadAllLines(path))
			{
				string[] fields = line.Split(',');
				for (int i = 0; i < fields.Length; i++)
				{
					fields[i] = fields[i].Trim();
				}
				if (fields[0] == "Model")
				{
					diagram.models.Add(new Model(fields[1] == "Logical"));
				}
				else if (fields[0] == "Entity")
				{
					((Model)(diagram.models[diagram.models.Count - 1])).entities.Add(new Entity(fields[1], fields[2]));
				}
				else if (fields[0].Length != 0)
				{
					throw new InvalidDataException(path + ": " + line);
				}
			}
			return diagram;
		}
		
		// The host program is not running here, so there is nothing to close.
		public void Quit()
		{
		}
	}
	
	public class Diagram
	{
		
		internal ArrayList models = new ArrayList();
		
		public Model ActiveModel()
		{
			return ((Model)(models[0]));
		}
		
		public ArrayList Models()
		{
			return models;
		}
	}
	
	public class Model
	{
		
		public bool Logical;
		
		internal ArrayList entities = new ArrayList();
		
		internal Model(bool logical)
		{
			Logical = logical;
		}
		
		public ArrayList Entities()
		{
			return entities;
		}
	}
	
	public class Entity
	{
		
		public string EntityName;
		
		public string TableName;
		
		internal Entity(string entityName, string tableName)
		{
			EntityName = entityName;
			TableName = tableName;
		}
	}
}
