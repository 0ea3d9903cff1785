using AutoMapper;

[assembly: Xamarin.Forms.Dependency(typeof(TorteTix.AutoMapperConfiguration))]

namespace TorteTix
{
    /// <summary>
    /// Registers two-way maps between app models and service records; members with matching names
    /// copy across, and only the renamed or converted ones are listed.
    /// </summary>
    public class AutoMapperConfiguration : IAutoMapperConfiguration
    {         
        public virtual void Configure()
        {
            // App may be built more than once in a process, and the static mapper is initialised
            // once: the earlier maps are dropped first.
            Mapper.Reset();
            Mapper.Initialize(cfg => {
            // Names are matched whole, never split for flattening: splitting makes AutoMapper 8
            // look through string's LINQ extension methods, which fails on current .NET.
            cfg.DestinationMemberNamingConvention = new LowerUnderscoreNamingConvention();
            cfg.CreateMap<Profile, TorteTix.OData.Person>()
                .ForMember(dest => dest.MobileNumber,
					       opts => opts.MapFrom(src => src.Telephone));

            cfg.CreateMap<TorteTix.OData.Person, Profile>()
                .ForMember(dest => dest.Telephone,
					       opts => opts.MapFrom(src => src.MobileNumber));

			cfg.CreateMap<Child, TorteTix.OData.Child>();
			cfg.CreateMap<TorteTix.OData.Child, Child>();

            cfg.CreateMap<ChatMessage, TorteTix.OData.ChatMessage>();
            cfg.CreateMap<TorteTix.OData.ChatMessage, ChatMessage>();

			cfg.CreateMap<Location, TorteTix.OData.Location>()
                .ForMember(dest => dest.CityName,
                           opts => opts.MapFrom(src => src.City));

            // Coordinates arrive as text and are parsed with the invariant culture so "51.5" reads
            // the same on a device using a comma decimal separator; a null or non-numeric value
            // makes the parse throw.
            cfg.CreateMap<TorteTix.OData.Location, Location>()
                .ForMember(dest => dest.City,
                           opts => opts.MapFrom(src => src.CityName))
				.ForMember(dest => dest.Latitude,
                           opts => opts.MapFrom(src => double.Parse(src.Latitude, System.Globalization.CultureInfo.InvariantCulture)))
				.ForMember(dest => dest.Longitude,
                           opts => opts.MapFrom(src => double.Parse(src.Longitude, System.Globalization.CultureInfo.InvariantCulture)));
            });
        }
    }
}
