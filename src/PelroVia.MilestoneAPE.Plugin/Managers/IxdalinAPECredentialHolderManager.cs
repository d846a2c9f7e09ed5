/*
 * Supplies the platform with credential holder (person) data from APE's person service, through
 * the connection manager's service client. Single lookups go through a cache of up to 500 entries.
 * For ids it does not hold, the cache calls RequestCredentialHolder, which fetches the person and
 * a 72x96 picture and maps them to an ACCredentialHolder. Searches query the service directly by
 * last name. OnPersonChanged drops the cached entry, reloads it and notifies the platform.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using PelroVia.MilestoneAPE.Client.Contracts;
using PelroVia.MilestoneAPE.Client.Contracts.Data;
using PelroVia.MilestoneAPE.Client.Utils;
using PelroVia.MilestoneAPE.Plugin.Definitions;
using PelroVia.MilestoneAPE.Plugin.Properties;
using VideoOS.Platform.AccessControl.Plugin;

namespace PelroVia.MilestoneAPE.Plugin.Managers
{
  public class IxdalinAPECredentialHolderManager : ACCredentialHolderManager
  {
    #region Members

    /// <summary>
    /// Size of the picture requested from APE for each credential holder.
    /// </summary>
    private static readonly Size          s_Size = new Size( 72, 96 );
    private readonly        ISystem       m_System;

    private readonly LimitedCache<string, ACCredentialHolder> m_CredentialHoldersCache;

    #endregion

    #region Constructors

    internal IxdalinAPECredentialHolderManager( ISystem system )
    {
      m_System = system;

      m_CredentialHoldersCache              =  new LimitedCache<string, ACCredentialHolder>( 500 );
      // The cache's loader: it supplies the holder for an id the cache does not hold, or null if
      // loading fails.
      m_CredentialHoldersCache.RequestObjectEvent += RequestCredentialHolder;
    }

    #endregion

    #region Properties

    public override bool CredentialHolderImageOverrideEnabled => false; 
    public override bool CredentialHolderSearchSupported      => true;

    #endregion

    #region Milestone events

    public override ACCredentialHolder GetCredentialHolder( string credentialHolderId )
    {
      return m_CredentialHoldersCache[credentialHolderId];
    }

    public override ACCredentialHolderSearchResults SearchCredentialHolders( string searchString, int searchLimit )
    {
      // An empty search or a non-positive limit returns an empty, non-truncated result without
      // calling APE.
      if ( string.IsNullOrEmpty( searchString ) || searchLimit <= 0 )
      {
        return new ACCredentialHolderSearchResults( new ACCredentialHolderSearchResult[0], false );
      }

      ACUtil.Log( false, LogLocation.ConfigurationManager, "Searching card holder matching " + searchString );

      try
      {
        IAPEPersonService apePersonService = m_System.ConnectionManager.ServiceClient.GetPersonService();
        // Matches by last name only.
        if ( !apePersonService.GetPersonsOfLastName( searchString, searchLimit, out IList<APEPerson> apePersons ) )
        {
          string unableMessage = string.Format( "Failed to search card holder {0}", searchString );
          ACUtil.Log( false, LogLocation.CredentialHolderManager, unableMessage );
          return new ACCredentialHolderSearchResults( new ACCredentialHolderSearchResult[0], false );
        }

        List<ACCredentialHolderSearchResult> credentials = new List<ACCredentialHolderSearchResult>( apePersons.Count );
        foreach ( APEPerson apePerson in apePersons )
        {
          // Ids use the invariant-culture form of PersonId, for example 1234 becomes "1234", which
          // is the form RequestCredentialHolder parses back with int.Parse.
          string                              id   = apePerson.PersonId.ToString( CultureInfo.InvariantCulture );
          string[]                            desc = { apePerson.Company };
          ACCredentialHolderSearchResult person = new ACCredentialHolderSearchResult( id, apePerson.DisplayName, desc );
          credentials.Add( person );
        }
        // The second argument signals that more may exist: a limit of 20 with 20 hits gives true,
        // while 19 hits gives false.
        return new ACCredentialHolderSearchResults( credentials, apePersons.Count == searchLimit );
      }
      catch ( Exception ex )
      {
        string unableMessage = string.Format( "Failed to search card holder {0}, {1}", searchString, ex );
        ACUtil.Log( true, LogLocation.CredentialHolderManager, unableMessage );
        // An exception yields null, unlike the empty result returned when the service reports
        // failure.
        return null;
      }
    }

    #endregion

    #region Public events

    public void OnPersonChanged( PersonChange personChange )
    {
      string id = personChange.PersonId.ToString( CultureInfo.InvariantCulture );
      // Assigning null removes the cached entry, so the read below loads fresh data from APE.
      m_CredentialHoldersCache[id] = null;

      var credentialHolder = m_CredentialHoldersCache[id];
      // If the reload fails, for example because the person no longer exists, no change event is
      // fired.
      if( credentialHolder != null ) FireCredentialHoldersChanged( new[] { credentialHolder } );
    }

    #endregion

    #region Cache interaction

    private ACCredentialHolder RequestCredentialHolder( object sender, string id )
    {
      ACUtil.Log( false, LogLocation.ConfigurationManager, "Loading card holder " + id );
      try
      {
        IAPEPersonService apePersonService = m_System.ConnectionManager.ServiceClient.GetPersonService();

        // A non-numeric id makes int.Parse throw; the catch below turns that into a null result.
        int personId = int.Parse( id );
        if ( !apePersonService.GetPersonOfId( personId, out APEPerson apePerson ) )
        {
          string unableMessage = string.Format( "Failed to find card holder {0}", id );
          ACUtil.Log( false, LogLocation.CredentialHolderManager, unableMessage );
          return null;
        }

        // The picture is requested only after the person has been found.
        Image picture = apePersonService.GetPersonPictureOfId( personId, s_Size);
        return GetACCredentialHolder( apePerson, picture );
      }
      catch ( Exception ex )
      {
        string unableMessage = string.Format( "Failed to load card holder {0}, {1}", id, ex );
        ACUtil.Log( true, LogLocation.CredentialHolderManager, unableMessage );
        return null;
      }
    }
    #endregion

    #region Utils

    private static ACCredentialHolder GetACCredentialHolder( APEPerson person, Image picture )
    {
      string[] description = { person.Company };
      // Adds the person and card numbers as extra properties, labelled with localized resource
      // strings.
      List<ACProperty> personProperties = new List<ACProperty>
                                          {
                                            new ACProperty( Resources.PersonNo, person.PersonNo.ToString( CultureInfo.InvariantCulture ) ),
                                            new ACProperty( Resources.CardNo, person.CardNo.ToString( CultureInfo.InvariantCulture ) ),
                                          };

      return new ACCredentialHolder( person.PersonId.ToString( CultureInfo.InvariantCulture ), person.DisplayName, description, picture, personProperties );
    }

    #endregion
  }
}
