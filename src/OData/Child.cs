/*
 * Holds a child as the OData service sends and receives it. AutoMapper converts it both ways with
 * the app's Child, with no per-member rules.
 */
namespace TorteTix.OData
{  
    public class Child
    {
        public Child()
        {
        }
        
        public int Id {
            get;
            set;
        }

		public int ParentId {
			get;
			set;
		}

        public string Year
        {
            get;
            set;
        }

        public int Age
        {
            get;
            set;
        }

        public string Course
        {
            get;
            set;
        }

		public string FirstName
		{
			get;
			set;
		}

		public string LastName
		{
			get;
			set;
		}
    }
    
}
