/*
 * Answers IProfileService calls from fixed in-memory data, with no storage or network access.
 * Lookups build a new Profile only for one hard-coded id, writes report success without changing
 * anything, and the two credential methods throw. No state is kept between calls, so they may run
 * in any order, and nothing saved is ever returned by a later lookup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorteTix
{
    /// <summary>
    /// The constructor takes no dependencies, so this class can be created directly wherever an
    /// IProfileService is needed.
    /// </summary>
    public class ProfileTestService : IProfileService
    {
        public ProfileTestService()
        {

        }

        /// <summary>
        /// Only id 1 matches, and any other id (0, negative or unknown) returns null, so callers
        /// must check for null. Children is not assigned here, unlike the same profile from
        /// GetByFacebookIdAsync.
        /// </summary>
        public async Task<Profile> GetAsync(int id)
        {
            if (id == 1)
            {
                var profile = new Profile()
                {
                    Id = 1,
                    FirstName = "Daniel",
                    LastName = "Brook",
                    Email = "daniel.brook@mail.example",
                    FacebookId = "100000000000001",
                    FacebookUrl = "https://www.facebook.com/app_scoped_user_id/100000000000001/",
                    FacebookVerified = true,
                    Gender = "male",
                    DateOfBirth = "01/01/1980",
                    Telephone = "99000001",
                    Locale = "en_US",
                    Timezone = "2",
                    NoOfChildren = 1,
                    SchoolName = "Hillside School",
                    PictureUrl = "https://photos.example/profile-1.jpg"
                };


               return profile;
               }
         return null;
        }

        /// <summary>
        /// The == comparison is exact and case-sensitive, and a null or any other id returns null.
        /// The match has the same field values as GetAsync(1), plus one child.
        /// </summary>
        public async Task<Profile> GetByFacebookIdAsync(string facebookId)
        {
            if (facebookId == "100000000000001")
            {
                var profile = new Profile()
                {
                    Id = 1,
                    FirstName = "Daniel",
                    LastName = "Brook",
                    Email = "daniel.brook@mail.example",
                    FacebookId = "100000000000001",
                    FacebookUrl = "https://www.facebook.com/app_scoped_user_id/100000000000001/",
                    FacebookVerified = true,
                    Gender = "male",
                    DateOfBirth = "01/01/1980",
                    Telephone = "99000001",
                    Locale = "en_US",
                    Timezone = "2",
                    NoOfChildren = 1,
                    SchoolName = "Hillside School",
                    PictureUrl = "https://photos.example/profile-1.jpg",
                    Children = new List<Child>()
                    {
                        new Child(){ Age = 11, Course = "Sciences", FirstName = "Bobby", LastName = "Jones", Year = "Form 1"}
                    }
                };

                return profile;
            }
            return null;
        }
       

        /// <summary>
        /// Returns true without storing anything, so a later GetAsync still returns the original
        /// values.
        /// </summary>
        public async Task<bool> SaveAsync(Profile profile)
        {
            return true;
        }

        /// <summary>
        /// Neither argument is read, and nothing is persisted.
        /// </summary>
        public async Task<bool> SetHomeLocation(Profile profile, Location location)
        {
            return true;
        }

        /// <summary>
        /// userId is ignored, so every call returns the same four profiles with ids 1 to 4, in a
        /// newly built list the caller may modify. Several entries share an external id, so they
        /// cannot be told apart by that field.
        /// </summary>
        public async Task<List<Profile>> GetDriversByUserIdAsync(int userId)
        {
            return new List<Profile>
            {
                new Profile(){Id = 1, FirstName = "Daniel", LastName = "Brook", Email = "daniel.brook@mail.example", FacebookId = "100000000000001", FacebookUrl = "https://www.facebook.com/app_scoped_user_id/100000000000001/", FacebookVerified = true, Gender = "male", DateOfBirth = "01/01/1980", Telephone = "99000001", Locale = "en_US", Timezone = "2", NoOfChildren = 1, SchoolName = "Hillside School", PictureUrl = "https://photos.example/profile-1.jpg"},
                 new Profile(){Id = 2, FirstName = "Peter", LastName = "Vale", Email = "peter.vale@mail.example", FacebookId = "100000000000001", FacebookUrl = "https://www.facebook.com/peter.vale.example", FacebookVerified = true, Gender = "male", DateOfBirth = "01/01/1980", Telephone = "79000002", Locale = "en_US", Timezone = "2", NoOfChildren = 1, SchoolName = "Hillside School", PictureUrl = "https://photos.example/profile-2.jpg"},
                  new Profile(){Id = 3, FirstName = "John", LastName = "Brook", Email = "daniel.brook@mail.example", FacebookId = "100000000000001", FacebookUrl = "https://www.facebook.com/app_scoped_user_id/100000000000001/", FacebookVerified = true, Gender = "male", DateOfBirth = "01/01/1980", Telephone = "99000001", Locale = "en_US", Timezone = "2", NoOfChildren = 1, SchoolName = "Hillside School", PictureUrl = "https://photos.example/profile-1.jpg"},
                 new Profile(){Id = 4, FirstName = "Mike", LastName = "Vale", Email = "peter.vale@mail.example", FacebookId = "100000000000001", FacebookUrl = "https://www.facebook.com/peter.vale.example", FacebookVerified = true, Gender = "male", DateOfBirth = "01/01/1980", Telephone = "79000002", Locale = "en_US", Timezone = "2", NoOfChildren = 1, SchoolName = "Hillside School", PictureUrl = "https://photos.example/profile-2.jpg"},
            };
        }

        /// <summary>
        /// No check is made on the ids, so even senderId == recipientId returns true.
        /// </summary>
        public async Task<bool> InviteUser(int senderId, int recipientId)
        {
            return true;
        }

        /// <summary>
        /// This method is not async, so the exception is thrown at the call itself rather than
        /// being stored in a returned Task.
        /// </summary>
        public Task<Profile> GetByUsernamePassAsync(string username, string password)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This throws at the call for the same reason, before any await.
        /// </summary>
        public Task ForgotPasswordAsync(string username)
        {
            throw new NotSupportedException();
        }
    }
}
