using AutoMapper;
using Java.Util;

namespace TorteTix
{
    public interface IAutoMapperConfiguration
    {
        void Configure();
    }

    /// <summary>
    /// Registers two-way maps between app models and service records; members with matching names
    /// copy across, and only the renamed or converted ones are listed.
    /// </summary>
    public class AutoMapperConfiguration : IAutoMapperConfiguration
    {         
        public virtual void Configure()
        {
            Mapper.CreateMap<Profile, TorteTix.OData.Person>()
                .ForMember(dest => dest.MobileNumber,
					       opts => opts.MapFrom(src => src.Telephone));

            Mapper.CreateMap<TorteTix.OData.Person, Profile>()
                .ForMember(dest => dest.Telephone,
					       opts => opts.MapFrom(src => src.MobileNumber));

			Mapper.CreateMap<Child, TorteTix.OData.Child>();
			Mapper.CreateMap<TorteTix.OData.Child, Child>();

            Mapper.CreateMap<ChatMessage, TorteTix.OData.ChatMessage>();
            Mapper.CreateMap<TorteTix.OData.ChatMessage, ChatMessage>();

			Mapper.CreateMap<Location, TorteTix.OData.Location>()
                .ForMember(dest => dest.CityName,
                           opts => opts.MapFrom(src => src.City));

            // Coordinates arrive as text and are parsed with the invariant culture so "51.5" reads
            // the same on a device using a comma decimal separator; a null or non-numeric value
            // makes the parse throw.
            Mapper.CreateMap<TorteTix.OData.Location, Location>()
                .ForMember(dest => dest.City,
                           opts => opts.MapFrom(src => src.CityName))
				.ForMember(dest => dest.Latitude,
                           opts => opts.MapFrom(src => double.Parse(src.Latitude, System.Globalization.CultureInfo.InvariantCulture)))
				.ForMember(dest => dest.Longitude,
                           opts => opts.MapFrom(src => double.Parse(src.Longitude, System.Globalization.CultureInfo.InvariantCulture)));
        }
    }
}
