using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ChangePasswordDto
{

}
