function greet(_name)
{
    return "Hello " + _name;
}
