/*
 * Makes AuthControllerBase concrete as this app's controller; it adds no members of its own.
 */
namespace Leader.Controllers;

using System.Data.Common;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;

public class AuthController : AuthControllerBase
{
}
